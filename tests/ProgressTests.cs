/*
 * Drives a running game through scripted commands (call, click, wait, frames, show) and reads back
 * player state and UI text to check four kinds of progression: replacing a lot's building for
 * love, the coin and love town upgrades, the tutorial goal chain with its gem rewards, and
 * experience levels. ReplaceMenu and Love are the shared setup. The first opens the replace card
 * for lot 1 with fixed earnings and a fixed cost multiplier. The second recomputes, from the same
 * game settings, the love that card should show, so the expected numbers follow the settings
 * rather than being fixed in the tests. Each test builds its own Game, so no state carries from
 * one test to the next.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issues 19, 20 and 34: replacing a lot's building for love, the town upgrades, the tutorial's goals and XP.</summary>
public class ProgressTests
{
	/// <summary>
	/// The replace card's path under the structure select menu; Price, LoveGained and ReplaceButton
	/// are appended to it.
	/// </summary>
	const string Card = "Main/Menus/StructureSelectMenuManager/BusinessInventory/StructureCardRare(Clone)/";
	const string Town = "Main/Menus/TownUpgrades/";

	/// <summary>A game whose town hall lot (earnings 32e16, cost multiplier 1.5) has the City Hall unlocked, its card open.</summary>
	static Game ReplaceMenu(out LotState lot)
	{
		var game = new Game();
		// Level 1 on the City Hall's building state unlocks it as the replacement the card offers.
		game.Player.BuildingStates.Find(b => b.Building.id == "Bsns_CityHall").Level.Value = 1;
		lot = game.Player.CityState.Find(s => s.BlockSpot == 1);
		// 3.2e17 is the 32e16 that Love assumes; changing one without the other breaks every love
		// assertion below.
		lot.GenerationEarnings.Value = BigDouble.create(3.2, 17);
		lot.UpgradeCostMultiplier.Value = 1.5;
		// The menu has to be open before the lot's overlay button exists to be clicked.
		game.Run("call Main/HUD HudManager.OpenMenu StructureSelect");
		game.Run("click Main/City/StructureSelect/Lot1/StructureSelectOverlay(Clone)/MenuButton");
		return game;
	}

	/// <summary>The love a replace gives: 1337 (earnings / 10^exp)^root + intersect, here (32)^0.4 = 4.</summary>
	static double Love(GameSettings s) { return Math.Round(1337 * Math.Pow(32e16 / Math.Pow(10, s.PrestigePointFormulaDenominatorExp), s.PrestigePointFormulaRoot)) + s.PrestigePointFormulaIntersect; }

	[Fact]
	public void ReplacingTheTownHallTakesThePriceGivesTheLoveAndRestartsTheLot()
	{
		var game = ReplaceMenu(out var lot);
		var love = Love(game.Get<GameSettings>());
		// The expected price is the lot's 1.5 cost multiplier times the base structure cost of
		// economy 7.
		var price = 1.5 * game.Get<Economies>().BuildingEconomies.First(e => e.economyID == 7).structureCost;
		game.Player.Money.Value = 10000;
		Assert.Equal(BigString.ToString(price, 2), game.Text(Card + "Price"));
		Assert.Equal(BigString.ToString(love, 2), game.Text(Card + "LoveGained"));

		game.Run("click " + Card + "ReplaceButton");
		// The replace first opens the empty-sequence popup; only after three seconds of game time
		// have the money, the love and the building changed and the menu closed.
		Assert.Equal(Menu.EmptySequencePopup, game.Get<UIState>().MenuOpen.Value);
		game.Run("wait 3");
		Assert.Equal(10000 - price, game.Player.Money.Value.ToFloat());
		Assert.Equal(love, game.Player.Love.Value.ToFloat(), 6);
		// The love is credited both to the player and to the replaced Town Hall's lifetime love.
		Assert.Equal(love, game.Player.BuildingStates.Find(b => b.Building.id == "Bsns_TownHall").LifetimeLove.Value.ToFloat(), 6);
		Assert.Equal("Bsns_CityHall", lot.Building.Value.id);
		// Replacing restarts the lot at construction level 1, counts one prestige and resets the
		// cost multiplier from 1.5 to 1.
		Assert.Equal((1L, 1L), (lot.ConstructionLevel.Value, lot.PrestigesDone));
		Assert.Equal(1, lot.UpgradeCostMultiplier.Value.ToFloat());
		Assert.Equal(Menu.None, game.Get<UIState>().MenuOpen.Value);
		// The intro sequence shows the new building's level-1 model until SequenceComplete is
		// called, which hides the manager.
		Assert.Contains("Bsns_CityHallLvl1(Clone)", game.Run("show Main/Menus/StructureIntroSequenceManager"));
		game.Run("call Main/Menus/StructureIntroSequenceManager StructureIntroSequenceManager.SequenceComplete");
		Assert.False(Program.Find("Main/Menus/StructureIntroSequenceManager").activeSelf);
	}

	[Fact]
	public void ReplaceLoveLeavesOutTheNewBuildingsLifetimeLoveAndShortGoldChangesNothing()
	{
		var game = ReplaceMenu(out var lot);
		var love = Love(game.Get<GameSettings>());
		// Love the City Hall has already earned is subtracted from the card's gain, so 5000
		// lifetime love makes the display read love − 5000.
		game.Player.BuildingStates.Find(b => b.Building.id == "Bsns_CityHall").LifetimeLove.Value = 5000;
		Assert.Equal(BigString.ToString(love - 5000, 2), game.Text(Card + "LoveGained"));

		game.Player.Money.Value = 2999;
		// With 2999 the button is not interactable, so the click below must change neither the
		// money nor the building, and the menu stays on ReplaceStructures.
		Assert.False(game.Interactable(Card + "ReplaceButton"));
		game.Run("click " + Card + "ReplaceButton");
		game.Run("wait 3");
		Assert.Equal(2999, game.Player.Money.Value.ToFloat());
		Assert.Equal("Bsns_TownHall", lot.Building.Value.id);
		Assert.Equal(Menu.ReplaceStructures, game.Get<UIState>().MenuOpen.Value);
	}

	[Fact]
	public void CoinUpgradesCycleTheirPricesAndBoostTheLots()
	{
		var game = new Game();
		var runner = game.Lot();
		// Baseline profit and round length, against which the x2 and −10% upgrades are measured.
		var (profit, length) = (runner.currentRoundProfit.Value, runner.fullRoundLength.Value);
		game.Run("call Main/HUD HudManager.OpenParentMenu TownUpgrades");
		// Starting money affords nothing, so the button is off and the HUD shows no upgrade
		// notification until money reaches 3e6.
		Assert.False(game.Interactable(Town + "CoinUpgradeManager/BuyButton"));
		Assert.DoesNotContain("UpgradeNotification", game.Run("show Main/HUD/TownUpgradeManager"));
		game.Player.Money.Value = 3e6;
		Assert.Contains("UpgradeNotification", game.Run("show Main/HUD/TownUpgradeManager"));

		// profitX2, then cutTimeX0.9 at 250K x 3, then loveX1.1 at x 2, then profitX2 again at x 4.
		game.Run("click " + Town + "CoinUpgradeManager/BuyButton");
		// The first purchase doubles the round profit exactly.
		Assert.Equal(2 * profit.ToFloat(), runner.currentRoundProfit.Value.ToFloat());
		Assert.Equal(("Production time -10%", "750K"), (game.Text(Town + "CoinUpgradeManager/Description"), game.Text(Town + "CoinUpgradeManager/Price")));
		game.Run("click " + Town + "CoinUpgradeManager/BuyButton");
		// The second purchase cuts the full round length to 0.9 of the baseline.
		Assert.Equal(0.9, (double)runner.fullRoundLength.Value / length, 5);
		Assert.Equal(("Love bonus +10%", "1.50M"), (game.Text(Town + "CoinUpgradeManager/Description"), game.Text(Town + "CoinUpgradeManager/Price")));
		game.Run("click " + Town + "CoinUpgradeManager/BuyButton");
		Assert.Equal(("All profits x2", "6.00M"), (game.Text(Town + "CoinUpgradeManager/Description"), game.Text(Town + "CoinUpgradeManager/Price")));
		Assert.Equal("12%", game.Text(Town + "LoveInfoManager/BoostPerLovePoint"));
		Assert.Equal(3, game.Player.CoinUpgrades.Value);
		// Worked: 3,000,000 − 250,000 − 750,000 − 1,500,000 = 500,000, which is below the next
		// 6.00M price, so the button turns off.
		Assert.Equal(5e5, game.Player.Money.Value.ToFloat());
		Assert.False(game.Interactable(Town + "CoinUpgradeManager/BuyButton"));
	}

	[Fact]
	public void LoveUpgradesOpenAtTheirGoalAndCostLove()
	{
		var game = new Game();
		game.Player.Love.Value = 100;
		game.Run("call Main/HUD HudManager.OpenParentMenu TownUpgrades");
		// Before the LoveUpgrade1 goal is reached, a click with 100 love buys nothing.
		game.Run("click " + Town + "LoveUpgradeManager/BuyButton");
		Assert.Equal(0, game.Player.LoveUpgrades.Value);

		// Moving the tutorial step to LoveUpgrade1's index opens love upgrades without playing
		// through the earlier goals.
		game.Player.TutorialStep.Value = game.Get<Economies>().PlayerGoals.FindIndex(g => g.ID == "LoveUpgrade1");
		game.Run("click " + Town + "LoveUpgradeManager/BuyButton");
		Assert.Equal(("All profits x1.5", "20"), (game.Text(Town + "LoveUpgradeManager/Description"), game.Text(Town + "LoveUpgradeManager/Price")));
		game.Run("click " + Town + "LoveUpgradeManager/BuyButton");
		// 100 − 70 = 30 love spent over two purchases; the second costs the shown 20, so the first
		// cost 10.
		Assert.Equal(70, game.Player.Love.Value.ToFloat());
		Assert.Equal(1.5, game.Get<PlayerUpgrades>().ProfitMultiplier.Value.ToFloat());
		// Love 70 at 2% + 10% a point: 840% more profit.
		Assert.Equal("840%", game.Text(Town + "LoveInfoManager/TotalBoostPercentage"));
	}

	[Fact]
	public void PoweringTheTownHallMeetsTheGoalGivesItsGemsAndShowsTheNext()
	{
		var game = new Game();
		// Until runs the game until the panel shows the first goal's 0/1 progress, because the
		// tutorial only appears some time after startup.
		game.Until(() => game.Text("Main/HUD/TutorialGoalManager/Panel/ProgressText") == "0/1");
		Assert.Equal("Power a business to run it by itself", game.Text("Main/HUD/TutorialGoalManager/Panel/GoalText"));
		var gems = game.Player.Gems.Value;
		game.Player.Money.Value = 25;
		// 25 money pays for powering lot 1, and clicking its overlay completes the power goal.
		game.Run("click Main/City/PowerUnlock/Lot1/PowerUnlockOverlay(Clone)");
		game.Run("wait 2");
		Assert.Equal(2, game.Player.TutorialStep.Value);
		// Index 1 of the goal table is the power goal, and its first reward is added to the gems.
		Assert.Equal(gems + (long)game.Get<Economies>().PlayerGoals[1].Rewards[0].Amount, game.Player.Gems.Value);
		Assert.Equal("Visit the carnival", game.Text("Main/HUD/TutorialGoalManager/Panel/GoalText"));
	}

	[Fact]
	public void EveryGoalKindOfTheDataCompletesInTurnUpToTheEnd()
	{
		var game = new Game();
		var goals = game.Get<Economies>().PlayerGoals;
		var ui = game.Get<UIState>();
		// meet waits until the shown goal is the given id, performs the action, then waits until
		// the tutorial step passes that goal's index, so the calls must follow the table's order.
		void meet(string id, Action act)
		{
			game.Until(() => game.Get<TutorialRunner>().TutorialItem.Value?.GoalData.ID == id);
			act();
			game.Until(() => game.Player.TutorialStep.Value == goals.FindIndex(g => g.ID == id) + 1);
		}
		// Each action directly sets the state or opens the menu the goal watches, instead of
		// playing the game up to it.
		meet("PowerUnlocks1", () => game.Player.CityState[0].PowerLevel.Value = 1);
		meet("Carnival1", () => game.Run("call Main/HUD HudManager.OpenMenu Carnival"));
		meet("Build3", () => game.Player.LifetimeConstructed.Value = 3);
		meet("Taxbreaks1", () => game.Run("call Main/HUD HudManager.OpenMenu TaxBreaks"));
		// The structure select button stays hidden from here until the Replace1 goal is met.
		Assert.False(Program.Find("Main/HUD/StructureSelectButton").activeSelf);
		meet("Build5", () => game.Player.LifetimeConstructed.Value = 5);
		// Meeting Build5 hands out a suitcase and opens the suitcase info menu.
		Assert.Equal((1, Menu.SuitcaseInfo), (game.Player.UnopenedSuitcases.Value, ui.MenuOpen.Value));
		meet("Suitcase1", () => game.Player.LifetimeSuitcases.Value = 1);
		game.Player.Love.Value = 10;
		// Pushing the first lot through BuildingReplaced signals a replace directly; love goes
		// from the 10 set above to 20.
		meet("Replace1", () => ui.BuildingReplaced.OnNext(game.Player.CityState[0]));
		Assert.True(Program.Find("Main/HUD/StructureSelectButton").activeSelf);
		Assert.Equal(20, game.Player.Love.Value.ToFloat());
		meet("LoveUpgrade1", () => game.Player.LoveUpgrades.Value = 1);
		game.Run("wait 3");
		// The last table entry is never passed: the step stops at goals.Count − 1 and the goal
		// panel hides.
		Assert.Equal(goals.Count - 1, game.Player.TutorialStep.Value);
		Assert.False(Program.Find("Main/HUD/TutorialGoalManager/Panel").activeSelf);
		// The totals match only if every addToGems reward in the table was paid exactly once.
		var gems = goals.SelectMany(g => g.Rewards).Where(r => r.Type == RewardType.addToGems).Sum(r => (long)r.Amount);
		Assert.Equal(gems, game.Player.Gems.Value);
	}

	[Fact]
	public void XpComesEvery40thCollectAndALevelUpShowsItsTitleForAWhile()
	{
		var game = new Game();
		var xp = game.Get<PlayerXpRunner>();
		game.Run("wait 3");
		var start = game.Player.Experience.Value;
		// The first 39 profit collects add no experience; the 40th adds the ProfitsCollected
		// amount once.
		for (int i = 0; i < 39; i++) xp.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.ProfitsCollected));
		Assert.Equal(start, game.Player.Experience.Value);
		xp.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.ProfitsCollected));
		Assert.Equal(start + xp.XpSources[PlayerXpSource.ProfitsCollected], game.Player.Experience.Value);
		Assert.False(Program.Find("Main/HUD/LevelUpManager/LevelUpEffect").activeSelf);

		// A replace collect raises the player to level 2; one frame lets the HUD show the new
		// level and title.
		xp.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.StructureReplaced));
		game.Run("frames 1");
		Assert.Equal("2", game.Text("Main/HUD/PlayerXPManager/PlayerLevel"));
		Assert.Contains("NewTitleText \"Resident\"", game.Run("show Main/HUD/LevelUpManager"));
		Assert.Equal((start + 35 - 25) / 50, Program.Find("Main/HUD/PlayerXPManager/XPSlider").GetComponent<Slider>().value, 4);
		// The level-up effect hides on its own within 3.5 seconds.
		game.Run("wait 3.5");
		Assert.False(Program.Find("Main/HUD/LevelUpManager/LevelUpEffect").activeSelf);

		// Past the last level the bar stays full.
		game.Player.Experience.Value = 2000000000f;
		game.Run("frames 1");
		// 2e9 experience lands on the top level, 7.
		Assert.Equal("7", game.Text("Main/HUD/PlayerXPManager/PlayerLevel"));
		Assert.Equal(1, Program.Find("Main/HUD/PlayerXPManager/XPSlider").GetComponent<Slider>().value);
	}
}
