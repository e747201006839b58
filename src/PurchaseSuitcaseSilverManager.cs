/*
 * Handles buying the silver suitcase with gems, mirroring the golden flow with the silver cost and
 * sequence. A click is turned into an affordability check that feeds both the purchase and the
 * shortfall prompt. The tutorial step gates interactability.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;

public class PurchaseSuitcaseSilverManager : MonoBehaviour
{
	[Inject] GameService gameService;
	[Inject] PlayerData playerData;
	[Inject] GameSettings gameSettings;
	[Inject] SuitcaseRunner suitcaseRunner;
	[Inject] UIState uiState;
	[Inject] NotEnoughGemsRunner GemsRunner;
	[Inject] Economies economies;

	public Button SilverSuitcaseButton;
	public Text SilverPrice;

	[PostInject]
	void Init()
	{
		// Share lets the purchase and prompt subscriptions see one affordability result per click.
		// The stream ends when this object is destroyed.
		var enabled = SilverSuitcaseButton.OnClickAsObservable()
		.Select(_ => playerData.Gems.Value >= gameSettings.SilverSuitcaseGemCost).TakeUntilDestroy(this).Share();

		enabled.Subscribe(_ =>
		{
			gameService.BuyWithGems(gameSettings.SilverSuitcaseGemCost, "SilverSuitcaseBought", () =>
			{
				AudioController.Instance.QueueEvent(new AudioEvent("SuitcaseSilverBought", AUDIOEVENTACTION.Play));
				suitcaseRunner.StartOpeningBoughtSilverSequence();
			});
		}).AddTo(this);

		enabled.Where(c => !c).Subscribe(_ => 
		{
			AudioController.Instance.QueueEvent(new AudioEvent("ButtonBasic", AUDIOEVENTACTION.Play));
			GemsRunner.NotEnoughGems(gameSettings.SilverSuitcaseGemCost - playerData.Gems.Value); 
		}).AddTo(this);

		SilverPrice.text = gameSettings.SilverSuitcaseGemCost.ToString();

		var tutorialStep = economies.PlayerGoals.FindIndex(goal => goal.ID == "Suitcase1");

		// With the "Suitcase1" goal at index 3, steps 4 and above enable the button.
		playerData.TutorialStep
		.Select(step => step > tutorialStep)
		.DistinctUntilChanged()
		.SubscribeToInteractable(SilverSuitcaseButton)
		.AddTo(this);
	}
}
