/*
 * Drives a headless game through suitcases: finding them when a goal is met or a profit is
 * collected, buying the three kinds, opening them card by card, and the blueprints they give
 * raising building levels and collection cards. Every test begins with Start, which runs the game
 * until the first tutorial step has passed, then moves the tutorial to a chosen goal by assigning
 * its index from Goal. Player state is set directly, while the interface is driven by text
 * commands on scene paths. Reveal and the Opening and Info paths are shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using Xunit;

/// <summary>Issues 21, 22 and 23: suitcases found, bought and opened, and the card collection.</summary>
public class SuitcaseTests
{
	/// <summary>
	/// Scene paths of the opening sequence and the suitcase info menu. Commands append a child
	/// path, or a component and method, to them.
	/// </summary>
	const string Opening = "Main/Menus/SuitcaseOpening/NewSuitCaseOpeningManager", Info = "Main/Menus/SuitcaseInfo";

	/// <summary>The game once its first goal (built one business) has moved the tutorial on.</summary>
	static Game Start()
	{
		var game = new Game();
		game.Until(() => game.Player.TutorialStep.Value > 0);
		return game;
	}

	/// <summary>
	/// Returns the goal's index in the goal list, or -1 when no goal has that ID. Tests assign it
	/// to TutorialStep, so the step is a position in this list.
	/// </summary>
	static int Goal(Game game, string id) { return game.Get<Economies>().PlayerGoals.FindIndex(g => g.ID == id); }

	/// <summary>
	/// Returns the first state whose building has the given id. First throws when no building
	/// matches.
	/// </summary>
	static BuildingState State(Game game, string id) { return game.Player.BuildingStates.First(b => b.Building.id == id); }

	static void Reveal(Game game, int cards)
	{
		// One tap on the touch controller reveals one card. The two-second wait gives the reveal
		// game time before the caller reads the scene.
		for (int i = 0; i < cards; i++) game.Run("click " + Opening + "/TouchController");
		game.Run("wait 2");
	}

	[Fact]
	public void TheBuild5SuitcaseIsFoundAndOpenedCardByCard()
	{
		var game = Start();
		var player = game.Player;
		// Making Build5 the current goal and then setting five lifetime buildings meets it. The
		// waits give the goal check time to grant the suitcase, which is counted as unopened.
		player.TutorialStep.Value = Goal(game, "Build5");
		game.Run("wait 2");
		player.LifetimeConstructed.Value = 5;
		game.Run("wait 3");
		Assert.Equal(1, player.UnopenedSuitcases.Value);
		Assert.Contains("OpenSuitcaseButton (button)", game.Run("show " + Info));
		// Gems are read before opening, so the final check counts only what this opening and its
		// goal add.
		var gems = player.Gems.Value;

		game.Run("call " + Info + "/SuitcaseManager SuitcaseManager.Open");
		// Three cards wait to be revealed, and each Reveal lowers ItemsLeft by one.
		Assert.Equal("3", game.Text(Opening + "/ItemsLeft"));
		Reveal(game, 1);
		Assert.Equal("2", game.Text(Opening + "/ItemsLeft"));
		Assert.Contains("BluePrintRare(Clone)", game.Run("show " + Opening));
		// The first card is a rare blueprint for City Hall, which is built at level 1. Its intro
		// sequence must be completed before the remaining cards are revealed.
		Assert.Equal(1, State(game, "Bsns_CityHall").Level.Value);
		Assert.Equal("You found City Hall!", game.Text("Main/Menus/StructureIntroSequenceManager/BusinessFoundText"));
		game.Run("call Main/Menus/StructureIntroSequenceManager StructureIntroSequenceManager.SequenceComplete");
		Reveal(game, 2);
		var shown = game.Run("show " + Opening);
		// Once all three cards are out, the sequence shows a gem card and a coin card beside the
		// rare blueprint and offers the close button.
		foreach (var card in new[] { "BluePrintRare(Clone)", "BusinessNameText \"City Hall\"", "BluePrintGem(Clone)", "BluePrintCoin(Clone)", "ItemsLeft \"0\"", "CloseSequenceButton" })
			Assert.Contains(card, shown);
		Assert.Equal(0, player.UnopenedSuitcases.Value);
		Assert.Equal("1.00K", game.Text("Main/HUD/PlayerMoneyText"));

		// Closing the sequence empties the blueprint container and leaves no menu open.
		game.Run("call " + Opening + " NewSuitCaseOpeningManager.CloseSequenceCompleted");
		game.Run("wait 2");
		Assert.Equal(Menu.None, game.Get<UIState>().MenuOpen.Value);
		Assert.Empty(Program.Find(Opening + "/BluePrintContentTransform").transform.Cast<object>());
		// Three gems from the suitcase, then the Suitcase1 goal's reward for the first opening.
		Assert.Equal(gems + 3 + 1300, player.Gems.Value);
	}

	[Fact]
	public void ANormalOpeningDrawsOnlyRewardsForTheCitysCategories()
	{
		var game = Start();
		var runner = game.Get<SuitcaseRunner>();
		// With one suitcase already opened, this is not the first opening.
		game.Player.LifetimeSuitcases.Value = 1;
		game.Player.UnopenedSuitcases.Value = 1;
		List<RewardGiven> opened = null;
		// The subscription keeps the reward list from the latest opening.
		runner.SuitcaseOpenings.Subscribe(r => opened = r.ToList());
		// A fixed seed makes the draw repeatable. With seed 7 the cards are coins, a common
		// blueprint and coins again.
		UnityEngine.Random.InitState(7);
		game.Run("call " + Info + "/SuitcaseManager SuitcaseManager.Open");
		Assert.Equal(0, game.Player.UnopenedSuitcases.Value);
		Assert.Equal(new[] { RewardType.multiplyCoins, RewardType.BlueprintCommon, RewardType.multiplyCoins }, opened.Select(r => r.Reward.Type));
		// The common blueprint went to the town hall, which is now at level 3.
		Assert.Equal(3, State(game, "Bsns_TownHall").Level.Value);
		Assert.Equal("2.00K", game.Text("Main/HUD/PlayerMoneyText"));

		// Only the town hall's lot is open: no legendary has a building there, and none is drawn twice.
		var drawn = Enumerable.Range(0, 100).Select(_ => runner.RandomSuitcase()).Where(s => s.Reward.isBuildingReward()).ToList();
		Assert.DoesNotContain(drawn, s => s.Reward.isLegendary() || s.BuildingState.Building.category != BuildingCategory.TownHall);
		// Equal counts before and after Distinct mean that no building state was drawn twice in
		// the hundred draws.
		Assert.Equal(drawn.Count, drawn.Select(s => s.BuildingState).Distinct().Count());
	}

	[Fact]
	public void BlueprintsRaiseStructureLevelsByTheTableAndBeyondIt()
	{
		var game = Start();
		var levels = game.Get<BlueprintLevels>();
		// Two blueprints still leave level 1, and the third reaches level 2.
		Assert.Equal(1, levels.CurrentLevel(2).StructureLevel);
		Assert.Equal(2, levels.CurrentLevel(3).StructureLevel);
		// Past the table's last level (100 blueprints), every 500 more give one more level.
		Assert.Equal(600, levels.NextLevel(100).BlueprintRequirement);
		// The next 500 after the 600 step would need 1100 blueprints. At 1099, one short, the
		// level reached at 600 still applies.
		var beyond = levels.CurrentLevel(1099);
		Assert.Equal(new[] { 7f, 600, 32 + 20000 }, new[] { beyond.StructureLevel, beyond.BlueprintRequirement, beyond.ProfitMultiplier });

		// Two blueprints take the town hall from 1 to 3: level 2, shown as an upgrade.
		var townHall = State(game, "Bsns_TownHall");
		// A hand-built suitcase skips the random draw. Its parsed reward is two common blueprints.
		game.Get<SuitcaseRunner>().StartOpeningSequence(new[] { new Suitcase { BuildingState = townHall, Reward = Reward.parseReward("BlueprintCommonX2") } });
		Reveal(game, 1);
		Assert.Equal(3, townHall.Level.Value);
		// The upgrade sequence shows both building models and the new profit multiplier.
		var upgrade = game.Run("show Main/Menus/StructureUpgradeSequenceManager");
		foreach (var text in new[] { "Bsns_TownHallLvl1(Clone)", "Bsns_TownHallLvl2(Clone)", "\"Profit x2\"", "\"Town Hall upgraded!\"" })
			Assert.Contains(text, upgrade);
	}

	[Fact]
	public void CollectsFindSuitcasesOnlyPastTheBuild5Goal()
	{
		var game = Start();
		// A chance of 1 makes every allowed collect find a suitcase, so the counts depend only on
		// the tutorial step.
		game.Get<GameSettings>().NormalSuitcaseChanceFromCollect = 1;
		game.Player.TutorialStep.Value = Goal(game, "Build5");
		Action collect = () => { game.Run("wait 5"); game.Run("click Main/City/Profit/Lot1/ProfitOverlay(Clone)/CollectButton"); };
		// At the Build5 step itself, a collect finds nothing.
		collect();
		Assert.Equal(0, game.Player.UnopenedSuitcases.Value);
		// One step later, each of the two collects gives a suitcase.
		game.Player.TutorialStep.Value++;
		collect();
		collect();
		Assert.Equal(2, game.Player.UnopenedSuitcases.Value);
		// The banner is read after one more second of game time.
		game.Run("wait 1");
		Assert.Contains("You found a suitcase while collecting!", game.Run("show Main/HUD/NotificationBannerPoolTransform"));
	}

	[Fact]
	public void EachSuitcaseIsBoughtForItsPriceWithItsGuaranteedItems()
	{
		var game = Start();
		var player = game.Player;
		// Sets the Suitcase1 goal with one suitcase already opened, lot 1 built, 150000 money and
		// 1800 gems. The gems equal the silver, gold and silver gem prices that the test then
		// spends.
		player.TutorialStep.Value = Goal(game, "Suitcase1");
		player.LifetimeSuitcases.Value = 1;
		player.CityState[1].ConstructionLevel.Value = 1;
		player.Money.Value = 150000;
		player.Gems.Value = 1800;
		game.Run("call Main/HUD HudManager.OpenMenu SuitcaseInfo");
		// At this step the gold suitcase cannot be bought. After the step is raised, purchases go
		// through.
		Assert.Contains("GoldenSuitcaseButton (button, not interactable)", game.Run("show " + Info));
		player.TutorialStep.Value++;
		List<RewardGiven> opened = null;
		game.Get<SuitcaseRunner>().SuitcaseOpenings.Subscribe(r => opened = r.ToList());
		// buy opens the menu, taps the button for one kind and closes any opening. It returns the
		// gem price, found as the drop in gems plus the gems the suitcase gave, or 0 when nothing
		// opened. For example, a silver buy that lowers gems by 497 and gives 3 gems returns 500.
		Func<string, long> buy = kind =>
		{
			// Cleared first, so a purchase that opens nothing leaves opened null.
			opened = null;
			var gems = player.Gems.Value;
			game.Run("call Main/HUD HudManager.OpenMenu SuitcaseInfo");
			game.Run("click " + Info + "/PurchaseSuitcase" + kind + "Manager/" + (kind == "Gold" ? "Golden" : kind) + "SuitcaseButton");
			if (opened != null) game.Run("call " + Opening + " NewSuitCaseOpeningManager.CloseSequenceCompleted");
			return opened == null ? 0 : gems - player.Gems.Value + opened.Where(r => r.Reward.Type == RewardType.addToGems).Sum(r => r.Reward.Amount());
		};

		buy("Normal");
		Assert.Equal(3, opened.Count);
		// Money ends at 50000 plus the coin cards' gains, so the normal suitcase took 100000 of
		// the 150000.
		Assert.Equal(50000 + opened.Where(r => r.Reward.Type == RewardType.multiplyCoins).Sum(r => (r.After - r.Before).ToInt()), player.Money.Value.ToInt());
		// The next normal suitcase costs 1.00M, more than the player has, so its button is
		// disabled.
		Assert.Equal("1.00M", game.Text(Info + "/PurchaseSuitcaseNormalManager/NormalPrice"));
		game.Run("call Main/HUD HudManager.OpenMenu SuitcaseInfo");
		Assert.Contains("NormalSuitcaseButton (button, not interactable)", game.Run("show " + Info));
		Assert.Equal(500, buy("Silver"));
		// A silver suitcase opens four cards, including a rare one. A gold suitcase opens six,
		// including a rare and a legendary.
		Assert.Equal(4, opened.Count);
		Assert.Contains(opened, r => r.Reward.isRare());
		Assert.Equal(800, buy("Gold"));
		Assert.Equal(6, opened.Count);
		Assert.Contains(opened, r => r.Reward.isRare());
		Assert.Contains(opened, r => r.Reward.isLegendary());
		Assert.Equal(500, buy("Silver"));
		// Each bought suitcase was opened at once, so none is left waiting.
		Assert.Equal(0, player.UnopenedSuitcases.Value);

		// Short of gems or money, nothing is bought.
		player.Gems.Value = 799;
		Assert.Equal(0, buy("Gold"));
		Assert.Null(opened);
		Assert.Equal(799, player.Gems.Value);
		// 999999 money is one short of the 1.00M normal price.
		player.Money.Value = 999999;
		buy("Normal");
		Assert.Null(opened);
	}

	[Fact]
	public void TheCollectionHasACardPerBuildingAndUnlocksAFoundOne()
	{
		var game = Start();
		// The card collection is in the briefcase popup, which is opened as a parent menu.
		game.Run("call Main/HUD HudManager.OpenParentMenu BriefcasePopup");
		const string Cards = "Main/Menus/BriefcasePopup/CardCollectionManager/";
		var common = game.Run("show " + Cards + "CommonContainer");
		// The town hall card starts at level 1, with 0 of the 2 blueprints needed for the next
		// level.
		Assert.Contains("CardCommon(Clone)\n    BusinessName \"Town Hall\"\n    SliderContainer\n      CardLevel \"1\"\n      CardAmount \"0/2\"", common);
		// Splitting on the locked card name gives one more piece than there are matches. So five
		// common cards and four rare cards are locked.
		Assert.Equal(5, common.Split("CardLocked(Clone)").Length - 1);
		Assert.Equal(4, game.Run("show " + Cards + "RareContainer").Split("CardLocked(Clone)").Length - 1);
		Assert.DoesNotContain("ZaltatiaIndicatorManager", game.Run("show Main/HUD"));

		// A found blueprint raises the town hall's card, and the first Zaltatia blueprint unlocks its card.
		var runner = game.Get<SuitcaseRunner>();
		runner.StartOpeningSequence(new[] {
			new Suitcase { BuildingState = State(game, "Bsns_TownHall"), Reward = Reward.parseReward("BlueprintCommonX2") },
			new Suitcase { BuildingState = State(game, "Bsns_Zaltatia_"), Reward = Reward.parseReward("FirstBlueprintLegendaryX1") } });
		// After two frames, the two blueprints show on the town hall card: level 2, with a new
		// target of 5.
		game.Run("frames 2");
		Assert.Contains("CardLevel \"2\"\n      CardAmount \"0/5\"", game.Run("show " + Cards + "CommonContainer"));
		var legendary = game.Run("show " + Cards + "LegendaryContainer");
		Assert.Contains("CardLegendary(Clone)\n    BusinessName \"Zaltatia\"", legendary);
		Assert.Contains("ZaltatiaButton", legendary);
		// Its info pages unlock a level at a time.
		Assert.Contains("LevelToggle1 (off) (button)\n  LevelToggle2 (off) (button, not interactable)", game.Run("show Main/Menus/BriefcasePopup/ZaltatiaPopupManager"));

		// The indicator shows until the Zaltatia popup is opened.
		Assert.Contains("ZaltatiaIndicatorManager", game.Run("show Main/HUD"));
		// PopupOpened marks the Zaltatia info as seen, which removes the HUD indicator.
		game.Run("call Main/Menus/BriefcasePopup/ZaltatiaPopupManager ZaltatiaPopupManager.PopupOpened");
		Assert.DoesNotContain("ZaltatiaIndicatorManager", game.Run("show Main/HUD"));
		Assert.Equal(1, State(game, "Bsns_Zaltatia_").InfoSeen.Value);
	}
}
