/*
 * Handles buying the normal suitcase with gold at a price that grows after each purchase. The
 * button is interactable only when the player can afford it and the tutorial is past the
 * "Suitcase1" goal. The price label follows the current price.
 */
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using System;
using System.Linq;

public class PurchaseSuitcaseNormalManager : MonoBehaviour
{
	[Inject] GameService gameService;
	[Inject] PlayerData playerData;
	[Inject] GameSettings gameSettings;
	[Inject] SuitcaseRunner suitcaseRunner;
	[Inject] TutorialRunner tutorialRunner;
	[Inject] Economies economies;

	public Button NormalSuitcaseButton;
	public Text NormalPrice;

	[PostInject]
	void Init()
	{
		NormalSuitcaseButton.OnClickAsObservable().Subscribe(_ => gameService.BuyWithGold(playerData.SuitcasePrice.Value, () => 
		{
			// Raises the price after a successful purchase. A price of 100 with a multiplier of
			// 1.5 becomes 150.
			playerData.SuitcasePrice.Value *= (double) gameSettings.NormalSuitcasePriceMultiplier;
			suitcaseRunner.StartOpeningBoughtNormalSequence();
		})).AddTo(this);

        var tutorialStep = economies.PlayerGoals.FindIndex(goal => goal.ID == "Suitcase1");

        // Re-evaluates whenever money, price or tutorial step changes. The button toggles only
        // when the combined result actually flips.
        playerData.Money
        .CombineLatest(playerData.SuitcasePrice, (money, price) => money >= price)
		.CombineLatest(playerData.TutorialStep, (affordable, step) => affordable && step > tutorialStep)
		.DistinctUntilChanged()
		.SubscribeToInteractable(NormalSuitcaseButton)
		.AddTo(this);

		playerData.SuitcasePrice
			.Select(p => BigString.ToString(p, 2))
			.SubscribeToText(
				NormalPrice
			)
		.AddTo(this);
	}
}
