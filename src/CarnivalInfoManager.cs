/*
 * Shows carnival info from the game settings: the duration in whole seconds, the range of coin
 * multipliers and a gem range. TryShowAd shows the carnival ad, except during the carnival
 * tutorial step when no ad is ready; in that case it signals the carnival runner instead.
 */
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using UniRx;

public class CarnivalInfoManager : MonoBehaviour
{
	[Inject]
	private GameSettings gameSettings;
	[Inject]
	private Economies economies;
	[Inject]
	private PlayerData playerData;
    [Inject]
    private AdService adService;
    [Inject]
    private CarnivalRunner carnivalRunner;

	public Text DurationText;
	public Text CoinMultiplierText;
	public Text GemAmountText;

	[PostInject]
	void Init()
	{
		DurationText.text = System.Convert.ToInt32(gameSettings.CarnivalDuration) + "s";

		var mult = gameSettings.CarnivalBoosters.Where(b => b.Type == CarnivalBoosterType.Multiplier).Select(b => b.Amount);
		CoinMultiplierText.text = mult.Min() + "-" + mult.Max() + "x";

		var gems = gameSettings.CarnivalBoosters.Where(b => b.Type == CarnivalBoosterType.Gems).Select(b => b.Amount);
		// The gem text runs from the first gem booster's amount to the sum of all of them, so
		// amounts 5, 10 and 20 give 5-35.
		GemAmountText.text = gems.First() + "-" + gems.Aggregate(0f, (a, b)=> a+b);
	}

    public void TryShowAd(){
        int carnivalGoalIndex = economies.PlayerGoals.FindIndex(goal => goal.ID == "Carnival1");
        if (playerData.TutorialStep.Value == carnivalGoalIndex + 1 && !adService.AdReady.Value) {
            carnivalRunner.TutorialStartWhenAdNotReady.SetValueAndForceNotify(true);
        } else {
            adService.ShowAd(AdPlacement.carnival);
        }
	}
}
