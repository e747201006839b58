/*
 * Handles buying the golden suitcase with gems. Each click is checked against the gem cost. Both
 * the purchase path and the not-enough-gems prompt read the shared click stream. The price label
 * is set once, and the button becomes interactable only after the tutorial passes the "Suitcase1"
 * goal.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PurchaseSuitcaseGoldManager : MonoBehaviour
{
	[Inject] GameService gameService;
	[Inject] PlayerData playerData;
	[Inject] GameSettings gameSettings;
	[Inject] SuitcaseRunner suitcaseRunner;
	[Inject] UIState uiState;
	[Inject] NotEnoughGemsRunner GemsRunner;
	[Inject] Economies economies;

	public Button GoldenSuitcaseButton;
	public Text GoldenPrice;

	[PostInject]
	void Init()
	{
		// Share makes both subscribers below see the same affordability value for each click.
		// TakeUntilDestroy ends the stream with this object.
		var enabled = GoldenSuitcaseButton.OnClickAsObservable()
		.Select(_ => playerData.Gems.Value >= gameSettings.GoldSuitcaseGemCost).TakeUntilDestroy(this).Share();

		enabled.Subscribe(_ =>
		{
			gameService.BuyWithGems(gameSettings.GoldSuitcaseGemCost, "GoldenSuitcaseBought", () => 
			{
				AudioController.Instance.QueueEvent(new AudioEvent("SuitcaseGoldBought", AUDIOEVENTACTION.Play));
				suitcaseRunner.StartOpeningBoughtGoldenSequence();
			});
		}).AddTo(this);

		enabled.Where(c => !c).Subscribe(_ => 
		{
			AudioController.Instance.QueueEvent(new AudioEvent("ButtonBasic", AUDIOEVENTACTION.Play));
			// Passes the gem shortfall to the runner, e.g. a cost of 50 with 30 gems gives 20.
			GemsRunner.NotEnoughGems(gameSettings.GoldSuitcaseGemCost - playerData.Gems.Value); 
		}).AddTo(this);

		GoldenPrice.text = gameSettings.GoldSuitcaseGemCost.ToString();

        // FindIndex gives -1 when no goal has ID "Suitcase1", so any step of 0 or more then
        // enables the button.
        var tutorialStep = economies.PlayerGoals.FindIndex(goal => goal.ID == "Suitcase1");

		playerData.TutorialStep
		.Select(step => step > tutorialStep)
		.DistinctUntilChanged()
		.SubscribeToInteractable(GoldenSuitcaseButton)
		.AddTo(this);
    }
}
