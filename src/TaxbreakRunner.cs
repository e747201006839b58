/*
 * Runs the taxbreak event, whose remaining seconds live in PlayerData.TaxbreakTimer. While the app
 * runs and the event is on, the timer drops by one each second; a watched taxbreak ad starts the
 * event or extends it, and time spent away is subtracted on start and on resume. From the timer it
 * derives the on/off state, the profit multiplier and texts, and whether a taxbreak can be
 * offered.
 */
using System;
using UnityEngine;
using Zenject;
using UniRx;
using System.Linq;

public class TaxbreakRunner : IInitializable {
	[Inject] AdService ads;
	[Inject] FrequencyCaps AdCaps;
	[Inject] GameSettings gameSettings;
	[Inject] PlayerData playerData;
	[Inject] SessionService session;

	[Inject("Root")]
	GameObject root;
	[Inject] Economies economies;

	public IObservable<bool> TaxBreaksAvailable;
	public ReactiveProperty<float> LastSecsAwayWithTaxBreak = new ReactiveProperty<float>(0);
	public ReactiveProperty<bool> TaxbreakEventOn;
	public ReactiveProperty<float> TaxbreakProfitMultiplier;
	public IObservable<string> TaxbreakProfitMultiplierText;
	public IObservable<string> TimerText;

	public ReactiveProperty<bool> TutorialStartWhenAdNotReady = Observable.Never<bool>().ToReactiveProperty();

	[PostInject]
	private void Init() {
		TaxbreakEventOn = playerData.TaxbreakTimer.Select(t => t > 0).DistinctUntilChanged().ToReactiveProperty();

		// Emits at start, one second after each resume, and whenever TaxbreakEventOn changes.
		var runnerStarts = Observable.Where(Observable.EveryApplicationPause(), p => !p).Delay(TimeSpan.FromSeconds(1)).StartWith(true).CombineLatest(TaxbreakEventOn, (a,b) => {
			return !a ? false : b;
		});

		var runnerStops = Observable.Merge(
			Observable.Where(Observable.EveryApplicationPause(), p => p), // stop timer when game pauses
			TaxbreakEventOn.Where(isOn => !isOn) // stop timer when eventOn turns to false
		);

		// The emitted value is ignored: each emission of runnerStarts swaps in a fresh one-second
		// interval through Switch. TakeUntil subscribes to runnerStops per interval, and
		// TaxbreakEventOn replays its current value, so an interval begun while the event is off
		// ends at once. A timer at 3 ticks to 2, 1, 0, and reaching 0 turns the event off.
		var tickStream = runnerStarts.Select(a => Observable.TakeUntil(Observable.Select(Observable.Interval(TimeSpan.FromSeconds(1)), i => Mathf.Max(0, playerData.TaxbreakTimer.Value - 1)),runnerStops)).Switch();

		tickStream.Subscribe(t => playerData.TaxbreakTimer.Value = t).AddTo(root);

		TaxbreakProfitMultiplier = TaxbreakEventOn.Select(eventOn => {
			// DurableTaxbreakMultiplier is read when the event turns on; later changes don't apply
			// until it turns on again.
			return !eventOn ? 1f : gameSettings.TaxbreakBonusX * playerData.DurableTaxbreakMultiplier.Value;
		}).ToReactiveProperty();

		// A multiplier of 1 is shown as "2x"; any other, such as 3, shows as itself, "3x".
		TaxbreakProfitMultiplierText = TaxbreakProfitMultiplier.Select(m => (m != 1 ? m : m +1) + "x").TakeUntilDestroy(root);

		TimerText = playerData.TaxbreakTimer.Select(timer => HudManager.formatSeconds(timer)).DistinctUntilChanged();

		ads.AdsWatched.Where(w => w.placement == AdPlacement.taxbreak).Where(w => TaxbreakEventOn.Value).Subscribe(a => {
			// Adds time capped at the maximum: timer 100, extend 60, max 120 gives 120.
			playerData.TaxbreakTimer.Value = Mathf.Min(playerData.TaxbreakTimer.Value + gameSettings.TaxbreakExtendTime, gameSettings.TaxbreakMaxDuration);
			playerData.LifetimeTaxbreaks.Value++;
		}).AddTo(root);

		// Registered after the extend handler, so an ad that starts the event isn't also counted
		// as an extension.
		ads.AdsWatched.Where(w => w.placement == AdPlacement.taxbreak).Where(w => !(TaxbreakEventOn.Value)).Subscribe(a => {
			playerData.TaxbreakTimer.Value = gameSettings.TaxbreakDuration;
			playerData.LifetimeTaxbreaks.Value++;
		}).AddTo(root);

		TutorialStartWhenAdNotReady.Subscribe(a => {
			playerData.TaxbreakTimer.Value = gameSettings.TaxbreakDuration;
			playerData.LifetimeTaxbreaks.Value++;
		}).AddTo(root);

		var tutorialStepTax = economies.PlayerGoals.FindIndex(goal => goal.ID == "Taxbreaks1");

		TaxBreaksAvailable = ads.AdReady.CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.taxbreak),(r, cp) => !r ? false : cp).CombineLatest(playerData.TutorialStep, (available, tutorial) => {
			// Without the "Taxbreaks1" goal the index is -1, so the tutorial check always passes;
			// at that exact step a taxbreak is offered even without a ready ad.
			return (available && tutorial >= tutorialStepTax) || tutorial == tutorialStepTax;
		}).DistinctUntilChanged().TakeUntilDestroy(root);

		// Waits one frame after resume before subtracting time away.
		Observable.EveryApplicationPause().Where(p => !p).DelayFrame(1).Subscribe(a => AdvanceIdleTimer()).AddTo(root);
	}
	public void Initialize() {
		AdvanceIdleTimer();
	}

	private void AdvanceIdleTimer() {
		float secondsElapsed = (float)TimeSpan.FromTicks(session.TicksSinceLastSave()).TotalSeconds;
		float beforeIdle = playerData.TaxbreakTimer.Value;
		playerData.TaxbreakTimer.Value = Mathf.Max(0f, playerData.TaxbreakTimer.Value - secondsElapsed);
		// Reports how much of the time away the taxbreak covered: with 300 seconds left and 500
		// away, the timer goes to 0 and this is 300.
		LastSecsAwayWithTaxBreak.SetValueAndForceNotify(Mathf.Min(beforeIdle, secondsElapsed)); // this is incase they have more than a taxbreak duration when leaving. We want a pop up self destruct. So we need to set a reactive prop"
	}
}
