/*
 * Runs the startup sequence as one chain of weighted jobs and feeds its combined progress into a
 * slider. The steps are: cover the screen, set up the environment, clear old cached configs, fetch
 * and cache new configs, block if the app is too old, wait for cloud sync, then load the "Main"
 * scene. Any error in the chain falls back to loading the main scene. The config step writes
 * configCache and then rebuilds settings from it, and the version check reads those rebuilt
 * settings. The transition animator is kept in the static Transition so EndTransition can finish
 * and destroy it after the scene changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using TheNextFlow.UnityPlugins;
using Zenject;
using Fabric.Crashlytics;

public class InitializationManager : MonoBehaviour
{
	[Inject]
	private GameInitializer initializer;

	[Inject]
	private BaseData baseData;

	[Inject]
	private StringCache configCache;

	[Inject]
	private ConfigLoader configLoader;

	[Inject]
	private GameSettings settings;

	[Inject]
	private LocalizationService loc;

	[Inject]
	private CloudInit cloudInit;

	[Inject]
	private SaveLoad saveLoad;


	public Slider ProgressSlider;
	public Animator SplashAnimator;
	public Animator TransitionAnimator;

	public static Animator Transition;



	void Start()
	{
		
		// Array order is run order; every job uses the default weight 1, so each of the seven gets
		// an equal share of the bar.
		var jobs = new WeightedJob[]
		{
			new WeightedJob(beginTransition()),
			new WeightedJob(() => InitializeEnvironmentVariables()),
			new WeightedJob(() => flushCacheIfOldSettings()),
			new WeightedJob(loadConfigs()),
			new WeightedJob(showForceUpdateIFTooOld()),
			new WeightedJob(cloudSyncResolved()),
			new WeightedJob(StartMainScene()),
		};

		// fall back to StartMainScene() if any previous step returns an error
		var jobqueue = WeightedJob.AsObservable(jobs).Catch((Exception _) => StartMainScene());

		// AsObservable emits values from 0 to 1, so multiplying by maxValue spans the slider;
		// AddTo ends the subscription when this component is destroyed.
		jobqueue
			.Select(p => p * ProgressSlider.maxValue)
			.Subscribe(p => ProgressSlider.value = p)
			.AddTo(this);
	}

	private void InitializeEnvironmentVariables()
	{
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Crashlytics.SetUserIdentifier(baseData.playerId);
	}

	/// <summary>
	/// Data version below 1 wipes every cached entry before configs are fetched.
	/// </summary>
	private void flushCacheIfOldSettings()
	{
		// new game data version fixes old config files
		// so all configs should be removed if old save is used.
		if (baseData.dataVersion < 1)
			configCache.Empty();
	}

	/// <summary>
	/// The cache is only emptied once a reply arrives, so a 10-second timeout leaves the old cache
	/// intact and errors into the fallback. Every pair becomes its own job, so with 3 pairs the
	/// inner chain has 5 jobs: empty, three writes, reload.
	/// </summary>
	private IObservable<float> loadConfigs()
	{
		return configLoader.Configs()
			.Timeout(TimeSpan.FromSeconds(10))
			.CatchObserverErrors()
			.SelectMany(list =>
			{
				var jobs = new WeightedJob[] { }
				.Concat(RXExt.Yield(new WeightedJob(() => configCache.Empty())))
				.Concat(list.Select(kv => new WeightedJob(() => configLoader.cache(kv))))
				.Concat(RXExt.Yield(new WeightedJob(() => reloadSettings())));
				return WeightedJob.AsObservable(jobs);
			});
	}

	private IObservable<float> cloudSyncResolved()
	{
		// Take(1) completes on the first resolved or failed signal; no signal within 10 seconds
		// errors into the fallback.
		return cloudInit.cloudSyncResolved
			.Timeout(TimeSpan.FromSeconds(10))
			.Take(1); // take the first: resolved/failed
	}

	private void reloadSettings()
	{
		// Reassigning the field means isTooOld, which runs later, reads settings built from the
		// freshly cached configs.
		settings = GameSettingsFactory.Customized(new GameSettings(), configCache);
	}

	private string version()
	{
		return Application.version;
	}

	private bool isTooOld()
	{
		// Version throws on strings it cannot parse; inside the chain, that error leads to the
		// fallback scene load.
		var appVersion = new Version(version());
		var minVersion = new Version(settings.MinimumSupportedVersion);

		return appVersion < minVersion;
	}

	private IObservable<float> showForceUpdateIFTooOld()
	{
		var showDialogIFNeeded = WeightedJob.ActionToObservable(() =>
		{
			if (isTooOld())
				ShowForceUpdateDialog();
		});

		// Defer checks again after the dialog step. If the app is too old, Never keeps the chain
		// from completing, so the main scene never loads.
		return showDialogIFNeeded.Concat(Observable.Defer(() => isTooOld() ? Observable.Never<float>() : Observable.Empty<float>()));
	}

	private void ShowForceUpdateDialog()
	{
		MobileNativePopups.OpenAlertDialog(
			loc.Text("ForceUpdate.Title"),
			loc.Text("ForceUpdate.Body"),
			loc.Text("ForceUpdate.Button"),
			() =>
				{
					Debuggable.debug(this, "Update button was pressed. Sending player to " + settings.AndroidUpdateUrl);
					Application.OpenURL(settings.AndroidUpdateUrl);
				});
	}

	private IObservable<float> StartMainScene()
	{
		// The first job keeps the transition across the scene change. The second job polls load
		// progress every frame below 0.9, emits 1 twice at 50 ms spacing, then allows activation.
		var jobs = new WeightedJob[]
		{
			new WeightedJob(() => { 
				DontDestroyOnLoad(TransitionAnimator.transform.root.gameObject);
				Transition = TransitionAnimator;
			}),
			new WeightedJob(LoadLevelAsync("Main")
				.SelectMany(asy => Observable.EveryUpdate().Select(a => asy.progress).TakeWhile(p => p < 0.9f)
					.Concat(Observable.Interval(TimeSpan.FromSeconds(0.05)).Select(_ => 1f).Take(2))
				.Concat(WeightedJob.ActionToObservable(() => asy.allowSceneActivation = true).Select(_ => 1f)))
		)};

		return WeightedJob.AsObservable(jobs);
	}
		
	public static IObservable<AsyncOperation> LoadLevelAsync(string level)
	{
		// Starting inside SelectMany defers the load until subscription; disabled activation keeps
		// the new scene from replacing this one until released.
		return Observable.Return(1f)
			.SelectMany(atarted =>
			{
				var status = SceneManager.LoadSceneAsync(level);
				status.allowSceneActivation = false;

				return Observable.ToObservable(loadScene(status), true).Take(1).Select(__ => status);
			});
	}

	static private System.Collections.IEnumerator loadScene(AsyncOperation status)
	{
		yield return status;
	}

	protected IObservable<float> gameSplash()
	{
		return animatorObservable(SplashAnimator, "Base Layer.LoadingIdle");
	}

	protected IObservable<float> beginTransition()
	{
		return animatorObservable(TransitionAnimator, "Base Layer.CoveringScreenIdle");
	}

	static public IObservable<float> animatorObservable(Animator animator, string state)
	{
		// Polls layer 0 every 0.1 seconds, then emits 0.5 once on the first match and completes.
		return Observable.Return(1f).SelectMany(_ => {

			var stateValue = Animator.StringToHash(state);
			animator.gameObject.SetActive(true);

			// the Animator state changes only some frames later, so poll it every 0.1 seconds
			return Observable.Interval(TimeSpan.FromSeconds(0.1))
				.Where(__ => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == stateValue)
				.First()
				.Select(___ => 0.5f);
			});
	}

	static public IObservable<float> EndTransition()
	{
		// With no stored transition, this completes at once with full progress.
		if (Transition == null) return Observable.Return(1f);

		// After the exit state is reached, the whole root is destroyed; TakeUntilDestroy stops
		// waiting if the object disappears first.
		Transition.SetTrigger("LoadingDone");

		return animatorObservable(Transition, "Base Layer.ExitDone")
		.SelectMany(_ => WeightedJob.ActionToObservable(() =>
			Destroy(Transition.transform.root.gameObject)))
		.TakeUntilDestroy(Transition.gameObject);
	}
}
