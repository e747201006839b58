/*
 * Shows the current tutorial goal in a panel with its localized text, a progress string and a
 * slider. The panel hides while a carnival is on or when the goal text is "None". Each non-null
 * TutorialItem from TutorialRunner is flattened into its Progress and Completed streams. On
 * completion the exit animation plays and an XP collect goes to PlayerXpRunner.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Big;

public class TutorialGoalManager : MonoBehaviour
{

	// MANAGEMENT - SCOPE INJECTED

	[Inject]
	private TutorialRunner m_tutorialRunner;

	[Inject]
	private Economies m_economies;

	[Inject]
	private LocalizationService m_localizationService;

	[Inject]
	private PlayerXpRunner m_playerXpRunner;

	[Inject]
	private UIState m_uiState;

	[Inject]
	private CarnivalRunner m_carnivalRunner;

	[Inject] 
	private GameSettings m_gameSettings;

	// READER

	[SerializeField]
	private GameObject Panel;

	// TEXT - TUTORIAL NAME

	[SerializeField]
	private Text GoalText;

	// SLIDER - CURRENT/TOTAL

	[SerializeField]
	private Slider ProgressSlider;

	// TEXT - CURRENT + TOTAL

	[SerializeField]
	private Text ProgressText;

	// ANIMATOR - TOUI CLOSED -> OPEN

	[SerializeField]
	private Animator EntryAnimator;

	// READER IMPLEMENTATIOM
	[PostInject]
	protected void Init()
	{
		// TUTORIAL - CURRENT

		var whenTutorial = m_tutorialRunner.TutorialItem.Where (item => item != null);
		// SelectMany merges the Progress streams of every tutorial item emitted so far into a
		// single stream, and the Completed streams the same way.
		var whenProgress = whenTutorial.SelectMany (item => item.Progress);
		var whenComplete = whenTutorial.SelectMany (item => item.Completed);

		// UI - VISIBILITY

		var whenPanelVisible = Observable.CombineLatest (
			whenTutorial.Select(item => item.GoalData.GoalText != "None"),
			m_carnivalRunner.CarnivalEventOn,
			(hasGoal, carnival) => (hasGoal && !carnival)
		);
		// GoalEntry fires each time the combined visibility emits true. That includes repeats when
		// the carnival flag or the item changes while the panel is already showing.
		whenPanelVisible.Subscribe (visible => {
			Panel.SetActive (visible);
			if (visible)
				EntryAnimator.SetTrigger ("GoalEntry");
		}).AddTo (this);

		// UI - COMPLETION

		whenComplete.Subscribe (_ => {
			EntryAnimator.SetTrigger ("GoalExit");
			// The XP fly effect starts from this panel's world position and travels HUD to HUD.
			m_playerXpRunner.XpCollects.OnNext(new PlayerXpCollect(transform.position, PlayerXpSource.Custom , FlyType.HudToHud));
		}).AddTo (this);

		// UI - TEXT

		whenTutorial
			.Where(item => item.GoalData.GoalText != "None")
			.Select(item => item.GoalData)
			.Select(data => GetLocalizedStringForGoalType(data))
			.SubscribeToText(GoalText)
			.AddTo(this);

		// UI - PROGRESS

		Observable.CombineLatest (
			whenProgress,
			whenTutorial,
			(pgr, item) => new Pair<BigDouble, PlayerGoalData>(pgr, item.GoalData)
		)
			.Select(pair => Big.BigString.ToString(pair.Progress.Floor(2), 2) + "/" + Big.BigString.ToString(pair.Data.Requirement.Amount, 2))
			.SubscribeToText (ProgressText)
			.AddTo (this);

		// The slider gets progress divided by requirement as floats, so 30 of 120 gives 0.25. The
		// text above instead floors progress to two decimals before formatting it.
		Observable.CombineLatest (
			whenProgress,
			whenTutorial,
			(pgr, item) => new Pair<BigDouble, PlayerGoalData>(pgr, item.GoalData)
		)
			.Select(pair => (pair.Progress.ToFloat() / pair.Data.Requirement.Amount.ToFloat()))
			.Subscribe (val => ProgressSlider.value = val)
			.AddTo (this);
	}

	/// <summary>
	/// Chooses format arguments by requirement type. Profits passes the required amount as a short
	/// big-number string, Taxbreaks passes the hours of the tax break duration, and other types
	/// pass nothing.
	/// </summary>
	string GetLocalizedStringForGoalType(PlayerGoalData data)
	{
		string localizedGoalText = string.Empty;
		
		switch (data.Requirement.Type)
		{
		case PlayerGoalTaskType.Profits:
			localizedGoalText = m_localizationService.Text(data.GoalText, Big.BigString.ToString(data.Requirement.Amount, 2));
			break;
		case PlayerGoalTaskType.Taxbreaks:
			// TimeSpan.Hours is only the hours component, so 5400 seconds gives 1 and 90000
			// seconds (25 hours) also gives 1.
			localizedGoalText = m_localizationService.Text(data.GoalText, TimeSpan.FromSeconds(m_gameSettings.TaxbreakDuration).Hours);
			break;
		default:
			localizedGoalText = m_localizationService.Text(data.GoalText);
			break;
		}
		
		return localizedGoalText;
	}
}
