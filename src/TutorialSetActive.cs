/*
 * Shows its GameObject only at tutorial steps that pass the Op comparison against the index of the
 * goal named Step. Showing waits m_delay seconds, but hiding takes effect at once. NextTutorial
 * lets a UI event advance the tutorial.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using System;

public class TutorialSetActive : MonoBehaviour
{

	// MANAGEMENT - SCOPE CLAIMED

	[Inject]
	private PlayerData m_playerData;
	[Inject]
	private Economies m_economies;
	[Inject]
	private TutorialRunner m_tutorialRunner;

	// DATA - CONTEXT

	[Inject("Root")]
	public GameObject root;

	// STEP TO SET VISIBLE AT

	[SerializeField]
	private string Step;

	// MATH OPERATION ON STEP

	[SerializeField]
	private TutorialSetActiveOp Op;

	// DELAY TO APPEAR IN SECONDS

	[SerializeField]
	private float m_delay;

	// LOCAL CALCULATED VALUES

	private int StepIndex;

	// READER
	[PostInject]
	protected void Init()
	{
		// Becomes -1 when no goal has this ID, and the comparisons then run against -1.
		StepIndex = m_economies.PlayerGoals.FindIndex(goal => goal.ID == Step);

		IObservable<bool> downstream_Appearance = Observable.Delay(m_playerData.TutorialStep.Select(step => IsVisible(step)), TimeSpan.FromSeconds(m_delay));
		IObservable<bool> downstream_Final = m_playerData.TutorialStep.Select(step => IsVisible(step));

		// The object is active only when both the current and the delayed value are true. A false
		// current value hides it at once, while a true one waits for the delayed stream. The
		// subscription ends when root is destroyed.
		Observable.CombineLatest(
			downstream_Final,
			downstream_Appearance,
			(a, b) => a ? b : false
		).TakeUntilDestroy(root).SubscribeToActive(gameObject).AddTo(this);
	}

	// LOCAL CALCULATED VALUES

	bool IsVisible(int step)
	{
		switch (Op)
		{
		case TutorialSetActiveOp.Equals:
			return step == StepIndex;
			
		case TutorialSetActiveOp.GreaterOrEq:
			return step >= StepIndex;
			
		case TutorialSetActiveOp.Greater:
			return step > StepIndex;
			
		default:
			// Any Op other than the three listed keeps the object hidden.
			return false;
		}
	}

	public void NextTutorial()
	{
		m_tutorialRunner.NextTutorialGoal ();
	}
}
