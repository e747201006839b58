using Big;
using UnityEngine;
using Xunit;

/// <summary>
/// Issues 17, 25 and 26: production rounds and collecting, the tax break, and welcome back after
/// time away, on the town hall (lot 1: 5 coins a construction level per 2 s round).
/// </summary>
public class EconomyTests
{
	const string Profit = "Main/City/Profit/Lot1/ProfitOverlay(Clone)/";
	const string Collect = "click " + Profit + "CollectButton";
	const string TaxbreakAd = "call Main/HUD/AdManager AdManager.ShowTaxbreakAd";
	const long Second = 10000000L;

	/// <summary>A new game whose ad networks have had time (their 2 s polls) to get ads ready.</summary>
	static Game withAd()
	{
		var game = new Game();
		game.Run("wait 3");
		game.Until(() => game.Get<AdService>().AdReady.Value);
		return game;
	}

	[Fact]
	public void CollectingARoundAddsItsProfitToTheMoneyAndStartsTheNextRound()
	{
		var game = new Game();
		// A new town hall holds its first profit, 1.
		game.Run(Collect);
		Assert.Equal("1", game.Text("Main/HUD/PlayerMoneyText"));
		Assert.False(game.Shown(Profit + "ProfitAmount"));
		game.Run("wait 2.1");
		Assert.Equal("5", game.Text(Profit + "ProfitAmount"));
		game.Run(Collect);
		Assert.Equal("6", game.Text("Main/HUD/PlayerMoneyText"));
		Assert.False(game.Shown(Profit + "ProfitAmount"));
		Assert.InRange(game.Lot().timeLeft.Value, 1, 2 * Second);
	}

	[Fact]
	public void RoundsFollowTheLevelsAndMilestonesAndAutomatedLotsCollectThemUntilACarnivalTakesTheMoney()
	{
		var game = new Game();
		var lot = game.Lot();
		Assert.Equal(2 * Second, lot.fullRoundLength.Value);
		Assert.Equal((BigDouble)5, lot.currentRoundProfit.Value);
		// Level 10 is a construction milestone: profit x2.
		lot.myState.ConstructionLevel.Value = 10;
		Assert.Equal((BigDouble)100, lot.currentRoundProfit.Value);
		// Power level 5 is a power milestone (time x0.75), and power automates the lot.
		lot.myState.PowerLevel.Value = 5;
		Assert.Equal(15 * Second / 10, lot.fullRoundLength.Value);
		game.Run("wait 3.1");
		Assert.Equal((BigDouble)201, lot.myState.AccumulatedProfit.Value);

		// During a carnival the collect goes to the carnival, not to the money.
		game.Get<CarnivalRunner>().CarnivalTimer.Value = 30;
		game.Run("frames 1");
		game.Run(Collect);
		Assert.Equal(BigDouble.ZERO, game.Player.Money.Value);
		Assert.True(game.Get<CarnivalRunner>().MoneyCollected.Value >= 201);
	}

	[Fact]
	public void TheTaxBreakAdDoublesTheRoundProfit()
	{
		var game = withAd();
		// Past the Taxbreaks1 goal the entry opens the menu, whose button shows the ad.
		game.Player.TutorialStep.Value = 5;
		game.Run("click Main/HUD/TaxBreaksWorldManager/TaxBreakEntry");
		Assert.Equal(Menu.TaxBreaks, game.Get<UIState>().MenuOpen.Value);
		game.Watch("call Main/Menus/TaxBreaks/TaxBreaksPopupManager TaxBreaksPopupManager.TryShowAd");
		Assert.Equal("4h 0m 0s ", game.Text("Main/HUD/TaxBreaksWorldManager/TaxbreakTimerText"));
		Assert.True(Program.Find("Main/HUD/TaxBreaksWorldManager/TaxBreakActive").activeSelf);
		Assert.Equal((BigDouble)10, game.Lot().currentRoundProfit.Value);
		game.Run(Collect);
		game.Run("wait 2.1");
		Assert.Equal("10", game.Text(Profit + "ProfitAmount"));
	}

	[Fact]
	public void MoreAdsExtendTheTaxBreakUpToItsCapAndItRunsOutInPlayAndAway()
	{
		var game = withAd();
		var timer = game.Player.TaxbreakTimer;
		game.Watch(TaxbreakAd);
		game.Watch(TaxbreakAd);
		Assert.InRange(timer.Value, 6 * 3600 - 3, 6 * 3600);
		for (int i = 0; i < 4; i++) game.Watch(TaxbreakAd);
		Assert.InRange(timer.Value, 12 * 3600 - 2, 12 * 3600);
		Assert.Equal(6, game.Player.LifetimeTaxbreaks.Value);
		var before = timer.Value;
		game.Run("wait 60");
		Assert.InRange(before - timer.Value, 59, 61);
		game.Run("away 3600");
		Assert.InRange(before - timer.Value, 3659, 3661);
		game.Run("away 40000");
		game.Run("wait 2");
		Assert.Equal(0, timer.Value);
		Assert.Equal(1f, game.Get<TaxbreakRunner>().TaxbreakProfitMultiplier.Value);
		Assert.Equal((BigDouble)5, game.Lot().currentRoundProfit.Value);
	}

	[Fact]
	public void TimeAwayCreditsTheRoundsAndTheDailyDoubleAdDoublesThem()
	{
		var game = withAd();
		var lot = game.Lot();
		// Power automates the lot (as the power unlock does); its first round starts now.
		lot.myState.PowerLevel.Value = 1;
		game.Run("away 3600");
		game.Run("wait 0.5");
		// The first profit, 1, and 1800 rounds of 5.
		Assert.Equal((BigDouble)9001, lot.myState.AccumulatedProfit.Value);
		Assert.Equal(Menu.WelcomeBackPopup, game.Get<UIState>().MenuOpen.Value);
		Assert.Equal("9.00K", game.Text("Main/Menus/WelcomeBackPopup/WelcomeBackManager/GoldEarnedText"));
		Assert.True(Program.Find("Main/Menus/WelcomeBackPopup/WelcomeBackManager/DoubleButton").activeSelf);
		game.Watch("call Main/Menus/WelcomeBackPopup/WelcomeBackManager WelcomeBackManager.DoubleButtonClicked");
		Assert.Equal((BigDouble)18002, lot.myState.AccumulatedProfit.Value);
		game.Run(Collect);
		Assert.Equal((BigDouble)18002, game.Player.Money.Value);
	}

	[Fact]
	public void AManualLotHoldsOneRoundAwayAndTheTaxBreakAddsItsShareOfTheRoundsItCovered()
	{
		var game = withAd();
		var lot = game.Lot();
		game.Run(Collect);
		game.Run("away 60");
		game.Run("wait 0.5");
		Assert.Equal((BigDouble)5, lot.myState.AccumulatedProfit.Value);
		// A short absence with little profit shows no popup.
		Assert.Equal(Menu.None, game.Get<UIState>().MenuOpen.Value);

		// The 4 h tax break ends while away: the covered rounds earn their share on top.
		game.Run(Collect);
		game.Watch(TaxbreakAd);
		game.Run("away 20000");
		Assert.Equal((BigDouble)10, lot.myState.AccumulatedProfit.Value);

		game.Run(Collect);
		lot.myState.PowerLevel.Value = 1;
		game.Watch(TaxbreakAd);
		game.Run("away 20000");
		// 10000 rounds of 5, and the 7200 (less one a second the timer ran) under the tax break earn
		// 5 more.
		Assert.InRange(lot.myState.AccumulatedProfit.Value.ToFloat(), 85995, 86000);
	}

	[Fact]
	public void ANewStartAfterTimeAwayCountsTheTaxBreakOnlyForTheTimeItRan()
	{
		var game = new Game();
		game.Lot().myState.PowerLevel.Value = 1;
		game.Player.TaxbreakTimer.Value = 100;
		game.Run("pause");
		UnbiasedTime.Instance.secondsMovedForward += 3600;
		var again = new Game(game.Data);
		// The first profit, 1, about 1800 rounds of 5, and the 50 under the tax break earn 5 more.
		Assert.InRange(again.Lot().myState.AccumulatedProfit.Value.ToFloat(), 9251, 9281);
		Assert.Equal(0, again.Player.TaxbreakTimer.Value);
		Assert.Equal(Menu.WelcomeBackPopup, again.Get<UIState>().MenuOpen.Value);
	}
}
