/*
 * Derives every upgrade-dependent value from the player's coin and love upgrade levels as reactive
 * properties, so readers update whenever a level, money or love changes. Init must run after
 * injection, and until then the public properties are null. A level counts bought items from the
 * front of an economy's item sequence: the next item sits at index level, and the first level
 * items supply the acquired boosters. Profit multipliers from the two tracks multiply, love
 * percentage bonuses add, and the current love multiplier combines the love held with the total
 * percentage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using Zenject;

public class PlayerUpgrades
{
	[Inject] PlayerData playerData;
	[Inject] Economies economies;
	[Inject] GameSettings gameSettings;
	
	public ReactiveProperty<BigDouble> ProfitMultiplier;
	ReactiveProperty<BigDouble> ProfitMultiplierFromCoinUpgrades;		// returns the profit multiplier that we've acquired from coin upgrades
	ReactiveProperty<BigDouble> ProfitMultiplierFromLoveUpgrades;		// returns the profit multiplier that we've acquired from love upgrades
	public ReactiveProperty<float> ProductionTimeMultiplier;
	
	public ReactiveProperty<UpgradeItem> NextCoinItem;
	public IObservable<bool> CanAffordNextCoinItem;
	
	public ReactiveProperty<UpgradeItem> NextLoveItem;
	public IObservable<bool> IsAllowedToBuyNextLoveItem;
	public ReactiveProperty<int> LovePercentageBonus;
	ReactiveProperty<int> LovePercentageBonusFromCoinUpgrades;
	ReactiveProperty<int> LovePercentageBonusFromLoveUpgrades;
	public ReactiveProperty<int> CurrentLovePercentage;
	public ReactiveProperty<BigDouble> CurrentLoveMultiplier;
	
	[PostInject]
	void Init()
	{
		// The level is the count of items bought, so the next item is at index level; upgradeItems
		// never ends, so there always is one.
		NextCoinItem = playerData.CoinUpgrades.Select(lvl => economies.CoinUpgrades.upgradeItems().Skip(lvl).First()).ToReactiveProperty();
		NextLoveItem = playerData.LoveUpgrades.Select(lvl => economies.LoveUpgrades.upgradeItems().Skip(lvl).First()).ToReactiveProperty();
		
		//profit
		ProfitMultiplierFromCoinUpgrades = playerData.CoinUpgrades.Select(lvl => acquiredMultiplier(lvl, economies.CoinUpgrades.upgradeItems())).ToReactiveProperty();
		ProfitMultiplierFromLoveUpgrades = playerData.LoveUpgrades.Select(lvl => acquiredMultiplier(lvl, economies.LoveUpgrades.upgradeItems())).ToReactiveProperty();
		// The two tracks multiply: a coin multiplier of 2 and a love multiplier of 3 give 6.
		ProfitMultiplier = ProfitMultiplierFromCoinUpgrades
			.CombineLatest(ProfitMultiplierFromLoveUpgrades, (a, b) => a * b).ToReactiveProperty();
		
		// Only cutTime boosters among the bought coin items count, multiplied from 1. Two 0.5
		// boosters give 0.25, and level 0 gives 1.
		ProductionTimeMultiplier = playerData.CoinUpgrades
			.Select(lvl => Enumerable.Take(economies.CoinUpgrades.upgradeItems(), lvl)
				.Where(i => i.booster.Type == BoosterType.cutTime)
				.Select(i => i.booster.Multiplier)
		        .Aggregate(1f, (a, b) => a * b)
			).ToReactiveProperty();
		
		// DistinctUntilChanged makes this emit only when affordability flips, not on every money
		// change.
		CanAffordNextCoinItem = playerData
			.Money.CombineLatest(NextCoinItem, (m, item) => m >= item.price)
			.DistinctUntilChanged();
		
		// FindIndex returns -1 when no goal has this ID, and then any step of -1 or more passes
		// the check below.
		var tutorialStep = economies.PlayerGoals.FindIndex(goal => goal.ID == "LoveUpgrade1");
		// Buying a love item needs both enough love and a tutorial step at or past that goal's
		// index.
		IsAllowedToBuyNextLoveItem = NextLoveItem
			.CombineLatest(playerData.Love, (item, love) => love >= item.price)
			.CombineLatest(playerData.TutorialStep, (canAffordNow, step) => canAffordNow && step >= tutorialStep)
			.DistinctUntilChanged();
		
		//love (prestige bonus)
		LovePercentageBonusFromCoinUpgrades = playerData.CoinUpgrades
			.Select(lvl => acquiredLoveBonus(lvl, economies.CoinUpgrades.upgradeItems())).ToReactiveProperty();
		// Love bonuses are taken from love-type boosters on both tracks, then summed below.
		LovePercentageBonusFromLoveUpgrades = playerData.LoveUpgrades
			.Select(lvl => acquiredLoveBonus(lvl, economies.LoveUpgrades.upgradeItems())).ToReactiveProperty();
		LovePercentageBonus = LovePercentageBonusFromCoinUpgrades
			.CombineLatest(LovePercentageBonusFromLoveUpgrades, (a, b) => a + b).ToReactiveProperty();
		
		// The base percentage from GameSettings is added on top of the bought bonus.
		CurrentLovePercentage = LovePercentageBonus.Select(b => b + gameSettings.PrestigeProfitMultiplierBasePercentage).ToReactiveProperty();
		// Worked example: 50 love at 10 percent gives 1 + 0.01·50·10 = 6.
		CurrentLoveMultiplier = playerData.Love.CombineLatest(CurrentLovePercentage, (amount, bonus) => PrestigeMultiplier(amount, bonus)).ToReactiveProperty();
	}

	/// <summary>
	/// Only profit-type boosters among the first level items count. The product starts at 1, so
	/// having none gives 1.
	/// </summary>
	BigDouble acquiredMultiplier(int level, IEnumerable<UpgradeItem> items)
		=> Enumerable.Take(items, level)
			.Where(i => i.booster.Type == BoosterType.profit)
			.Select(i => i.booster.Multiplier)
			.Aggregate(new BigDouble(1), (a, b) => a * b);
	
	/// <summary>
	/// Each love booster adds (multiplier − 1)·100, rounded by Convert.ToInt32 (ties go to even).
	/// One 1.25 booster gives 25, and two give 50.
	/// </summary>
	int acquiredLoveBonus(int level, IEnumerable<UpgradeItem> items)
		=> Enumerable.Take(items, level)
		    .Where(i => i.booster.Type == BoosterType.love)
		    .Select(i => i.booster.Multiplier)
			.Aggregate(0, (current, multiplier) => current + Convert.ToInt32((multiplier - 1) * 100));
	
	/**
	 * Returns the multiplier from love gained from prestiging
	 * - the amount of love gained during the current prestige
	 * - the multiplier related the total love % bonus (%ge shown in the love UI screen)
	 */
	public BigDouble PrestigeMultiplier(BigDouble loveAmount, float lovePercentage)
		=> 1L + 0.01 * loveAmount * lovePercentage;
}

/// <summary>
/// One purchasable step: the booster it grants and its price.
/// </summary>
public class UpgradeItem
{
	public Booster booster;
	public BigDouble price;
}
