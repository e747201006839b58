/*
 * Plays a fresh Game per test through its scene, by clicks, holds, waits and pauses that save, and
 * checks lot state, money and shown texts; the constructor gathers every notification banner for
 * the milestone checks.
 */
using System;
using System.Collections.Generic;
using Big;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>
/// Issues 15, 16, 18: unlocking a lot and its power, raising its levels by holding the overlay
/// buttons, and a power shortage and its fix with gems, through the lot overlays as the player
/// builds them.
/// </summary>
public class LotTests
{
	/// <summary>
	/// Paths run through the scene hierarchy; overlay names end in (Clone) because each lot's
	/// overlay is an instantiated copy.
	/// </summary>
	const string Money = "Main/HUD/PlayerMoneyText", Toggles = "Main/HUD/PlantingTogglingManager/";
	const string Construct1 = "Main/City/ConstructMenu/Construct/Lot1/ConstructOverlay(Clone)";
	const string Power1 = "Main/City/PowerMenu/Power/Lot1/PowerOverlay(Clone)";
	const string Shortage1 = "Main/City/Shortage/Lot1/ShortageOverlay(Clone)", Warning = "Main/HUD/PowerWarningManager";
	const string Fix = "Main/Menus/InstaShortageManager/";

	readonly Game game = new Game();
	readonly List<string> banners = new List<string>();

	public LotTests() { game.Get<UIState>().Notifications.Subscribe(banners.Add); }

	[Fact]
	public void UnlockingALotTakesItsCostBuildsItAndStartsItsProduction()
	{
		const string unlock = "Main/City/Unlock/Lot2/UnlockOverlay(Clone)";
		var player = game.Player;
		int erected = player.BuildingsErected.Value, constructed = player.LifetimeConstructed.Value;
		// The unlock costs 10, as 15 falling to 5 shows, so 9 cannot pay: the overlay is not
		// interactable and the money stays at 9.
		player.Money.Value = 9;
		game.Run("click " + unlock);
		Assert.False(game.Interactable(unlock));
		Assert.False(game.Lot(2).myState.Active.Value);
		Assert.Equal("9", game.Text(Money));

		player.Money.Value = 15;
		game.Run("click " + unlock);
		Assert.Equal("5", game.Text(Money));
		Assert.True(game.Lot(2).myState.Active.Value);
		Assert.False(game.Shown(unlock));
		Assert.Equal(erected + 1, player.BuildingsErected.Value);
		Assert.Equal(constructed + 1, player.LifetimeConstructed.Value);
		Assert.True(game.Shown("Main/City/Buildings/Lot2/Bsns_BakeryLvl1(Clone)"));
		Assert.Equal("Bakery is open!", game.Text("Main/Menus/StructureIntroSequenceManager/BusinessFoundText"));
		game.Run("click " + Toggles + "ConstructToggle");
		Assert.True(game.Shown("Main/City/ConstructMenu/Construct/Lot2/ConstructOverlay(Clone)"));
		game.Run("wait 3.1");
		Assert.Equal("10", game.Text("Main/City/Profit/Lot2/ProfitOverlay(Clone)/ProfitAmount"));
		// A building that already has blueprints keeps them when its lot is unlocked.
		var cafe = player.BuildingStates.Find(b => b.Building.id == "Bsns_Cafe");
		cafe.Level.Value = 3;
		player.Money.Value = 1000000;
		game.Run("click Main/City/Unlock/Lot3/UnlockOverlay(Clone)");
		Assert.True(game.Lot(3).myState.Active.Value);
		Assert.Equal(3, cafe.Level.Value);

		// The pause saves into game.Data, and a second Game loaded from that folder must find lot
		// 2 still unlocked.
		game.Run("pause");
		var again = new Game(game.Data);
		Assert.True(again.Lot(2).myState.Active.Value);
		Assert.False(game.Shown(unlock));
	}

	[Fact]
	public void UnlockingPowerAutomatesTheLotAndHoldsAfterALoad()
	{
		const string unlock = "Main/City/PowerUnlock/Lot1/PowerUnlockOverlay(Clone)";
		// The power unlock costs 25, since 40 falls to 15, so 24 leaves the lot unautomated.
		game.Player.Money.Value = 24;
		game.Run("click " + unlock);
		// myState.Automated is the stored flag; the runner's Automated is the effective one, which
		// a shortage holds false.
		Assert.False(game.Lot().myState.Automated.Value);

		game.Player.Money.Value = 40;
		game.Run("click " + unlock);
		Assert.Equal("15", game.Text(Money));
		Assert.True(game.Lot().Automated.Value);
		Assert.False(game.Shown(unlock));
		game.Run("click " + Toggles + "PowerToggle");
		Assert.Equal("1", game.Text(Power1 + "/CurrentLevelText"));
		// The round restarts by itself: three rounds of 5 pile up on the first collect's 1.
		game.Run("wait 6.5");
		Assert.Equal("16", game.Text("Main/City/Profit/Lot1/ProfitOverlay(Clone)/ProfitAmount"));

		game.Run("pause");
		Assert.True(new Game(game.Data).Lot().Automated.Value);
	}

	[Fact]
	public void HoldingConstructBuysLevelsAtTheirPricesAndAMilestoneDoublesTheProfit()
	{
		var runner = game.Lot();
		var profit = runner.currentRoundProfit.Value;
		var price = runner.CurrentConstructionPrice.Value;
		long level = 1;
		BigDouble cost = 0;
		// Skip(1) drops the value the subscription gets at once. Each later change adds the levels
		// gained times the price read at the previous change, so a jump from 1 to 3 at price p
		// adds 2p.
		runner.myState.ConstructionLevel.Skip(1).Subscribe(l => { cost += (l - level) * price; level = l; price = runner.CurrentConstructionPrice.Value; });
		game.Player.Money.Value = 2000;
		game.Run("click " + Toggles + "ConstructToggle");
		game.Run("hold " + Construct1 + " 3");
		Assert.InRange(level, 26, 49);
		// The money left must match 2000 minus that tracked cost, compared as floats to three
		// decimal places.
		Assert.Equal((2000 - cost).ToFloat(), game.Player.Money.Value.ToFloat(), 3);
		Assert.Equal(level.ToString(), game.Text(Construct1 + "/CurrentLevelText"));
		Assert.Equal("2", game.Text(Construct1 + "/CurrentMilestoneLevelText"));
		Assert.Contains("Milestone! Profit x2", banners);
		Assert.Equal((profit * level * 4).ToFloat(), runner.currentRoundProfit.Value.ToFloat());

		// Late in a hold, when several levels come at once, gold for one and a half buys one.
		var reached = level;
		game.Player.Money.Value = 0;
		// The hold is driven by hand so that money can be set partway through it; with no money,
		// the first 1.5 s buy nothing.
		Engine.PointerDown(Program.Find(Construct1));
		game.Run("wait 1.5");
		// One and a half prices cover one level only, so the batch must stop there rather than
		// fail or take more.
		game.Player.Money.Value = runner.CurrentConstructionPrice.Value * 1.5;
		game.Run("frames 5");
		Engine.PointerUp(Program.Find(Construct1));
		Assert.Equal(reached + 1, level);
		Assert.False(game.Interactable(Construct1 + "/AddButton"));
	}

	[Fact]
	public void AShortageSuspendsAutomationUntilHeldPowerReachesItsRequirementAndPowerMilestonesCutTheRound()
	{
		var runner = game.Lot();
		// Power 5 against a requirement of 6 is a shortage: the stored flag stays on, the
		// effective one goes off, and the shortage overlay and HUD warning show.
		runner.myState.PowerLevel.Value = 5;
		runner.myState.ConstructionLevel.Value = 25;
		// The construction milestone at 25 asks for the first power level priced above its own.
		Assert.Equal(6, runner.PowerRequirement.Value);
		Assert.True(runner.myState.Automated.Value);
		Assert.False(runner.Automated.Value);
		Assert.True(game.Shown(Shortage1) && game.Shown(Warning));

		game.Player.Money.Value = 1000;
		game.Run("click " + Toggles + "PowerToggle");
		game.Run("hold " + Power1 + " 2");
		Assert.InRange(runner.myState.PowerLevel.Value, 10, 24);
		Assert.True(runner.Automated.Value);
		Assert.False(game.Shown(Shortage1) || game.Shown(Warning));
		// The round length checked next is in 100 ns ticks: 2 s × 0.75 × 0.75 = 1.125 s =
		// 11,250,000 ticks, with 1000 ticks of slack either side.
		Assert.Contains("Milestone! Production time 75%", banners);
		// Two milestones of 0.75 cut the 2 s round.
		Assert.InRange(runner.fullRoundLength.Value, 11249000, 11251000);
	}

	[Fact]
	public void AShortageIsPricedInSecondsOfTheCityEarningsAndFixedWithGems()
	{
		var runner = game.Lot();
		var service = game.Get<GameService>();
		// A prestiged lot whose power unlock and six missing levels cost many seconds of earnings.
		runner.myState.UpgradeCostMultiplier.Value = 1e6;
		runner.myState.ConstructionLevel.Value = 25;
		game.Run("click " + Toggles + "PowerToggle");
		// Worked: the power unlock at 25 × 10^6, plus six levels starting at 20 × 10^6 and rising
		// by 1.2 each, 20e6 × (1.2^6 − 1) / 0.2 ≈ 198.6e6, makes about 223.6e6 coins, turned into
		// seconds of city earnings and then into gems.
		var coins = 25e6 + 20e6 * (Math.Pow(1.2, 6) - 1) / 0.2;
		var price = service.SecondsToGems((float)(coins / service.TotalEarningsPerSecond.Value.ToFloat()));
		Assert.True(price > 15, "above the curve's first minute");
		Assert.Equal(price.ToString(), game.Text(Fix + "GemAmount"));

		game.Player.Gems.Value = price - 1;
		game.Run("click " + Fix + "FixButton");
		Assert.Equal(price - 1, game.Player.Gems.Value);
		Assert.Equal(0, runner.myState.PowerLevel.Value);

		game.Player.Gems.Value = price + 3;
		game.Run("click " + Toggles + "PowerToggle");
		game.Run("click " + Fix + "FixButton");
		// price + 3 gems pay the price and leave 3, and the lot gets the 6 power levels it
		// required.
		Assert.Equal(3, game.Player.Gems.Value);
		Assert.Equal(6, runner.myState.PowerLevel.Value);
		Assert.True(runner.Automated.Value);
		Assert.False(game.Shown("Main/Menus/InstaShortageManager") || game.Shown(Shortage1) || game.Shown(Warning));
	}
}
