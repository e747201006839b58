using System;
using System.Collections.Generic;
using Big;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using ChartboostSDK;
using Xunit;

/// <summary>Issues 24 and 27: the carnival event, and the rewarded ads it starts with.</summary>
public class CarnivalAdTests
{
	const string Entry = "Main/HUD/CarnivalManager/CarnivalEntry";

	[Fact]
	public void ACarnivalFromTheAdToThePayout()
	{
		var game = new Game();
		var carnival = game.Get<CarnivalRunner>();
		var lot = game.Lot().myState;
		game.Player.TutorialStep.Value = 3; // past the Carnival1 goal
		Assert.False(game.Interactable(Entry)); // no ad is ready yet
		game.Until(() => game.Interactable(Entry));
		game.Run("click " + Entry);
		Assert.Equal(Menu.Carnival, game.Get<UIState>().MenuOpen.Value);
		game.Run("call Main/Menus/Carnival/CarnivalInfoManager CarnivalInfoManager.TryShowAd");
		game.Until(() => carnival.CarnivalEventOn.Value);
		var gems = game.Player.Gems.Value;
		while (carnival.CarnivalEventOn.Value)
			if (lot.AccumulatedProfit.Value > 0) game.Run("click Main/City/Profit/Lot1/ProfitOverlay(Clone)/CollectButton");
			else Engine.Frame();
		var taps = Program.Find("Main/HUD/CarnivalManager/TapSlider").GetComponent<Slider>();
		Assert.True(taps.value >= taps.maxValue && taps.maxValue == 9);
		Assert.Equal(Menu.CarnivalSuccessfull, game.Get<UIState>().MenuOpen.Value);
		Engine.Run(2);
		Assert.Equal(game.Text("Main/Menus/CarnivalSuccessfull/CarnivalSuccessManager/CoinsCollected"), game.Text("Main/HUD/PlayerMoneyText"));
		Assert.Equal("3", game.Text("Main/Menus/CarnivalSuccessfull/CarnivalSuccessManager/GemsCollected"));
		Assert.Equal(gems + 3, game.Player.Gems.Value);
		Assert.Equal(1, game.Player.LifetimeCarnivals.Value);
	}

	[Fact]
	public void TapMilestonesAddGemsAndMultiplyEveryCoinInEachEventAndResumingEndsTheEvent()
	{
		var game = new Game();
		var carnival = game.Get<CarnivalRunner>();
		var lot = game.Lot();
		// At the step after the Carnival1 goal, with no ad ready, the event starts without an ad.
		game.Player.TutorialStep.Value = 3;
		game.Run("call Main/Menus/Carnival/CarnivalInfoManager CarnivalInfoManager.TryShowAd");
		Assert.True(carnival.CarnivalEventOn.Value);
		Assert.Equal(0, game.Player.AdsInLifetime);
		// One lot with a 2 s round: 20 s x 0.5 taps a second x 0.9.
		Assert.Equal(9, carnival.MaxTaps.Value);
		lot.MoneyCollects.OnNext(10);
		lot.MoneyCollects.OnNext(10);
		Assert.Equal(0, carnival.GemsClaimed.Value);
		lot.MoneyCollects.OnNext(10); // 3 >= 0.3 x 9
		Assert.Equal(1, carnival.GemsClaimed.Value);
		Engine.Run(1.5f); // the tutorial's first reward is in
		var gems = game.Player.Gems.Value;
		game.Run("pause");
		game.Run("resume");
		Assert.False(carnival.CarnivalEventOn.Value);
		Engine.Run(2);
		Assert.Equal((BigDouble)30, game.Player.Money.Value);
		Assert.Equal(gems + 1, game.Player.Gems.Value);

		// The next event pays its milestones afresh, the first one too.
		game.Watch("call Main/Menus/Carnival/CarnivalInfoManager CarnivalInfoManager.TryShowAd");
		Assert.True(carnival.CarnivalEventOn.Value);
		for (int i = 0; i < 3; i++) lot.MoneyCollects.OnNext(10);
		Assert.Equal(1, carnival.GemsClaimed.Value);
		lot.MoneyCollects.OnNext(10);
		lot.MoneyCollects.OnNext(10); // 5 >= 0.5 x 9: x2 on all coins so far
		Assert.Equal((BigDouble)100, carnival.MoneyCollected.Value);
	}

	[Fact]
	public void WatchedAdsRotateByTheNetworkWeightsAndAreSaved()
	{
		var game = new Game();
		var ads = game.Get<AdService>();
		var networks = new List<AdNetwork>();
		ads.AdStarted.Subscribe(a => networks.Add(a.network));
		for (int i = 1; i <= 30; i++)
			game.Watch("call Main/HUD/AdManager AdManager.ShowTaxbreakAd");
		// The first ad uses the first weight row; AppLovin weighs 0 in the row after it.
		Assert.DoesNotContain(AdNetwork.AppLovin, networks.Skip(1));
		Assert.Contains(AdNetwork.UnityAds, networks);
		Assert.Contains(AdNetwork.AdColony, networks);
		Assert.Equal(30, game.Player.AdsInSession);
		Assert.All(game.Player.AdsWatched, h => Assert.Equal(AdPlacement.taxbreak, h.placement));
		game.Run("pause");
		var again = new Game(game.Data);
		Assert.Equal(30, again.Player.AdsWatched.Count);
		Assert.Equal(30, again.Player.AdsInLifetime);
		Assert.Equal(0, again.Player.AdsInSession);
	}

	[Fact]
	public void ADailyCapOrACooldownTurnsAPlacementOffUntilTheCooldownEnds()
	{
		var game = new Game();
		game.Player.TutorialStep.Value = 9;
		bool daily = false;
		game.Get<FrequencyCaps>().placementEnabledByCapping(AdPlacement.dailydouble).Subscribe(b => daily = b);
		game.Until(() => game.Interactable(Entry));
		game.Watch("call Main/HUD/AdManager AdManager.ShowCarnivalAd");
		Engine.Run(100); // the event is over, the 2 minute cooldown is not
		Assert.False(game.Interactable(Entry));
		Engine.Run(25);
		Assert.True(game.Interactable(Entry));
		for (int i = 2; i <= 6; i++)
		{
			Assert.True(daily);
			game.Watch("call Main/HUD/AdManager AdManager.ShowDailyDoubleAd");
		}
		Engine.Run(60); // 5 a day, no cooldown
		Assert.False(daily);
	}

	[Fact]
	public void AFailedOrSkippedAdOpensItsPopupAndGivesNoReward()
	{
		var game = new Game();
		var ads = game.Get<AdService>();
		var ui = game.Get<UIState>();
		game.Until(() => ads.AdReady.Value);
		try
		{
			Advertisement.NextShow = AdColony.NextShow = AppLovin.NextShow = Chartboost.NextShow = AdOutcome.Failed;
			game.Run("call Main/HUD/AdManager AdManager.ShowTaxbreakAd");
			Engine.Run(2);
			Assert.Equal(Menu.AdFailedPopup, ui.MenuOpen.Value);
			Assert.Equal(0, game.Player.TaxbreakTimer.Value);
			Assert.Equal(0, game.Player.AdsInLifetime);
			// Only Unity Ads and AdColony tell a skip; the others' close counts as watched.
			AdWatched last = null;
			ads.AdResults.Subscribe(r => last = r);
			int watched = 0;
			for (int i = 0; i < 20 && (last == null || last.result != AdService.V2PShowResult.Skipped); i++)
			{
				watched = game.Player.AdsInLifetime;
				Advertisement.NextShow = AdColony.NextShow = AdOutcome.Skipped;
				game.Run("call Main/HUD/AdManager AdManager.ShowTaxbreakAd");
				Engine.Run(2);
			}
			Assert.Equal(Menu.AdSkippedPopup, ui.MenuOpen.Value);
			Assert.Equal(watched, game.Player.AdsInLifetime);
		}
		finally { Advertisement.NextShow = AdColony.NextShow = AppLovin.NextShow = Chartboost.NextShow = AdOutcome.Watched; }

		// Past the Build5 goal, the first ad watched after the skipped one can find a suitcase.
		game.Get<GameSettings>().NormalSuitcaseChanceFromAd = 1;
		game.Player.TutorialStep.Value = game.Get<Economies>().PlayerGoals.FindIndex(g => g.ID == "Build5") + 1;
		var suitcases = game.Player.UnopenedSuitcases.Value;
		game.Watch("call Main/HUD/AdManager AdManager.ShowTaxbreakAd");
		Assert.Equal(suitcases + 1, game.Player.UnopenedSuitcases.Value);
	}
}
