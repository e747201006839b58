/*
 * Drives the tutorial from the player's TutorialStep. Each step is delayed one second, kept only
 * if it indexes PlayerGoals, and turned into a goal item exposed as TutorialItem. When that item
 * completes, the completion waits while an EmptySequencePopup is open or a suitcase sequence is
 * showing. It then pays the rewards, advances the step and opens the goal's completion popup if
 * one is set. Suitcase rewards set TutorialSuitcaseFound instead of being granted.
 */
using Big;
using UnityEngine;
using UniRx;
using System;
using Zenject;

public class TutorialRunner
{
	[Inject("Root")]	  GameObject		        m_root;
	[Inject]			  PlayerData		        m_playerData;
	[Inject]			  Economies		            m_economies;
	[Inject]			  PlayerGoalItemFactory     m_playerGoalItemFactory;

	[Inject]			  RewardService		        m_rewardService;
	[Inject]			  UIState				    m_uiState;
	[Inject]			  SuitcaseRunner		    m_suitcaseRunner;
	

	public ReadOnlyReactiveProperty<PlayerGoalItem>	TutorialItem;

	/// <summary>
	/// Built from Never, so it holds no value until GiveRewards assigns one.
	/// </summary>
	public ReactiveProperty<SuitcaseSource>		    TutorialSuitcaseFound = Observable.Never<SuitcaseSource>().ToReactiveProperty();


	[PostInject]
	public void Init()
	{
		TutorialItem = m_playerData.TutorialStep
			.Delay(TimeSpan.FromSeconds(1))
			.Where(step => step >= 0 && step < m_economies.PlayerGoals.Count)
			.Select(step => m_playerGoalItemFactory.Create( m_economies.PlayerGoals[step])).ToReadOnlyReactiveProperty();

		var completedItems = TutorialItem.SelectMany(_ => _.Completed)
			.SelectMany(item => {
				// While the empty-sequence popup is open, the item is held back until the first
				// menu value other than that popup arrives.
				if(m_uiState.MenuOpen.Value == Menu.EmptySequencePopup)			return m_uiState.MenuOpen
																						.Where(menu => menu != Menu.EmptySequencePopup)
																						.Take(1)
																						.Select(menu => item);
				else															return Observable.Return(item);
					}
			)
			.SelectMany(item => {
				if(m_suitcaseRunner.ShowingSequence.Value)
					return	m_suitcaseRunner.ShowingSequence.Where(showing => !showing).Take(1).Select(showing => item);
				else
					return Observable.Return(item);
				}
			);

		completedItems.Subscribe(item => {
			GiveRewards(item.GoalData);
			NextTutorialGoal();
		}).AddTo(m_root);

		// A goal whose CompletedPopup is Menu.None opens nothing on completion.
		completedItems.Where(item => item.GoalData.CompletedPopup != Menu.None )
			.Subscribe(item => {
				m_uiState.MenuOpen.Value = item.GoalData.CompletedPopup;
			}).AddTo(m_root);
	}

	public void GiveRewards(PlayerGoalData data)
	{
		foreach(var r in data.Rewards)
		{
			if(r.Type == RewardType.addToSuitcases)		TutorialSuitcaseFound.Value = SuitcaseSource.Collects;
			else										m_rewardService.AddResourceReward(r, IncomeType.TUTORIAL);
		}
	}

	public void NextTutorialGoal()
	{
		// Once the step passes the last goal index, the Where filter drops it and no new item is
		// created.
		m_playerData.TutorialStep.Value++;
	}

	public void SkipAllTutorials()
	{
		// Sets the step to the last goal index, not past it, so the final goal is still created:
		// 10 goals give step 9.
		m_playerData.TutorialStep.Value = m_economies.PlayerGoals.Count - 1;
	}

}
