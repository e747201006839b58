/*
 * Offers a gem-priced instant fix for every economy runner whose power is short. A live list of
 * short runners feeds a summed coin price. For each runner, that price is its missing power
 * upgrades plus any unlock price. The coin total is turned into seconds of earnings and then into
 * gems, with a minimum taken from the settings. The panel shows only while shortages exist and the
 * power menu is open. A click either buys the fix with gems or passes the missing gem amount to
 * the not-enough-gems flow.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class InstaShortageManager : MonoBehaviour
{
    [Inject]
    private GameService gameService;
    [Inject]
    private PlayerData playerData;
    [Inject]
    private UIState uiState;
    [Inject]
    private GameSettings gameSettings;
    [Inject]
    private NotEnoughGemsRunner GemsRunner;
    public Text GemAmount;
    public Button FixButton;
    public GameObject PriceIsFree;
    private ReadOnlyReactiveProperty<int> PriceInGems;
    private ReadOnlyReactiveProperty<System.Collections.Generic.IEnumerable<LotEconomyRunner>> shortagedRunners;

    [PostInject]
    private void Init()
    {
        // Each runner maps to itself while short and to null otherwise; CombineLatest emits once
        // every runner has reported, then the nulls are filtered out.
        shortagedRunners = this.gameService.EconomyRunners.Values.Select(r => r.PowerShortage.Select(isShort => isShort ? r : null)).CombineLatest().Select(rs => rs.Where(r => r != null)).ToReadOnlyReactiveProperty();
        shortagedRunners.Select(rs => rs.Count() > 0).CombineLatest(this.uiState.MenuOpen.Select(m => m == Menu.Power), (hasRunners, isMenu) => hasRunners && isMenu).DistinctUntilChanged().SubscribeToActive(gameObject);

        // Switch drops the old price stream whenever the set of short runners changes, so only the
        // current set is summed.
        var shortagePrice = shortagedRunners.Select(rs => rs.Select(r => this.powerUpgradePrice(r)).CombineLatest().Select(prices => prices.Aggregate((a, b) => a + b))).Switch();
        // For example, 600 coins at 10 coins per second is 60 seconds, which is converted to gems
        // and raised to InstaFixMinimumPrice if lower.
        PriceInGems = shortagePrice.CombineLatest(this.gameService.TotalEarningsPerSecond, (coins, rate) => coins / rate).Select(secs => this.gameService.SecondsToGems(secs.ToFloat())).Select(price => System.Math.Max(this.gameSettings.InstaFixMinimumPrice, price)).ToReadOnlyReactiveProperty();

        // Affordability is checked at click time against the current gem count and price.
        FixButton.OnClickAsObservable().Select(_ => playerData.Gems.Value >= PriceInGems.Value).Subscribe(canAfford =>
		{
			if(canAfford)
				gameService.BuyWithGems(PriceInGems.Value, "InstaShortageFix", InstaFix);
			else
				GemsRunner.NotEnoughGems(PriceInGems.Value - playerData.Gems.Value);
		}).AddTo(this);
        PriceInGems.Select(c => BigString.ToString(c, 2)).SubscribeToText(GemAmount).AddTo(this);
        // A zero price hides the gem amount and shows the free marker instead.
        var shouldDisplay = PriceInGems.Select(price => price > 0).DistinctUntilChanged().TakeUntilDestroy(this);
        shouldDisplay.SubscribeToActive(this.GemAmount.gameObject);
        shouldDisplay.Select(costs => !costs).SubscribeToActive(this.PriceIsFree);
    }

    private IObservable<BigDouble> powerUpgradePrice(LotEconomyRunner runner)
    {
        // Automated runners need no unlock, so their unlock part is a constant zero.
        var unlockPrice = runner.myState.Automated.Select(a => a ? Observable.Return((BigDouble)0L) : runner.PowerUnlockPrice).Switch();

        // The upgrades needed are the requirement minus the current level; the first one costs the
        // current power price and each next one is multiplied by the economy's multiplier.
        return runner.myState.PowerLevel.CombineLatest(runner.PowerRequirement,
            (powerLevel, requirement) => requirement - powerLevel
        ).Select(
            neededUpgrades => geometricSequence(runner.Economy.Value.powerCostMultiplier, neededUpgrades) * runner.CurrentPowerPrice.Value
        ).CombineLatest(unlockPrice, (a, b) => a + b);
    }

    /// <summary>
    /// Sum of the first n powers of the multiplier: multiplier 2 and n 3 give (1-8)/(1-2) = 7, that
    /// is 1+2+4.
    /// </summary>
    private BigDouble geometricSequence(float multiplier, long n) => (1 - BigDouble.Pow(multiplier, n)) / (1 - multiplier);

    /// <summary>
    /// ToList copies the current short set before any power level is written.
    /// </summary>
    public void InstaFix() => this.shortagedRunners.Value.ToList().ForEach(r => r.myState.PowerLevel.Value = r.PowerRequirement.Value);
}
