/*
 * Checks gem boosters and the gem shop against a running game. Boosters spend gems on skipped time
 * or a global multiplier, measured through a powered town hall's accumulated profit. Shop
 * purchases go through the purchasing service, and the tests choose its next outcome with
 * UnityPurchasing.NextPurchasePaid. Started advances 1.5 seconds so the first tutorial goal's gems
 * are in, and Profit flattens the lot's BigDouble profit to a rounded double for InRange checks.
 */
using Big;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Issues 28 and 29: gem boosters, and the gem shop's in-app purchases and quick buy.</summary>
public class ShopTests
{
	const string Boosters = "Main/Menus/GemBoosterManager/GemBoosterShopTransform/";
	const string Pack = "Main/Menus/IAPShopManager/ConentNode/IAPShopItem(Clone)";
	const string Banner = "Main/HUD/NotificationBannerPoolTransform/NotificationBanner(Clone)/NotificationText";

	/// <summary>The town hall, automated so that skipped time counts in full.</summary>
	static LotEconomyRunner TownHall(Game game)
	{
		var lot = game.Lot();
		// Power level 1 makes the lot run its rounds unattended, so a skip credits whole rounds.
		lot.myState.PowerLevel.Value = 1;
		return lot;
	}

	/// <summary>A new game, run until the first tutorial goal's gems are in.</summary>
	static Game Started()
	{
		var game = new Game();
		Engine.Run(1.5f);
		return game;
	}

	static double Profit(LotEconomyRunner lot)
	{
		var p = lot.myState.AccumulatedProfit.Value;
		return System.Math.Round(p.numerator * System.Math.Pow(10, p.exponent));
	}

	[Fact]
	public void ATwoHourSkipBoughtWithGemsGivesTheLotsTwoHoursOfProfit()
	{
		var game = Started();
		var lot = TownHall(game);
		game.Run("wait 0.5");
		Assert.Equal("Get 2 hours of profit now", game.Text(Boosters + "AddToHoursItem(Clone)/DescText"));
		Assert.Equal("20", game.Text(Boosters + "AddToHoursItem(Clone)/PurchasePriceText"));
		game.Player.Gems.Value = 50;
		var before = Profit(lot);
		var left = lot.timeLeft.Value;
		game.Run("click " + Boosters + "AddToHoursItem(Clone)/BuyButton");
		// 50 − 20 = 30 gems.
		Assert.Equal(30, game.Player.Gems.Value);
		// 3600 rounds of 2 s at 5 coins, and the part of the round already done stays done.
		Assert.InRange(Profit(lot) - before, 18000, 18005);
		game.Run("frames 1");
		Assert.InRange(lot.timeLeft.Value, left - 500000, left);
		Assert.Equal("You skipped 2 hours!", game.Text(Banner));
		Assert.Equal("+2 hours of profit", game.Text("Main/HUD/GemBoosterOverlay.addToHours/DescText"));
	}

	[Fact]
	public void ADaySkipTheMultiplierAndTooFewGems()
	{
		var game = Started();
		var lot = TownHall(game);
		game.Player.Gems.Value = 550;
		var before = Profit(lot);
		game.Run("click " + Boosters + "AddToDaysItem(Clone)/BuyButton");
		// A day skip: 86400 s / 2 s = 43200 rounds at 5 coins = 216000, plus up to 5 for the round
		// in progress.
		Assert.InRange(Profit(lot) - before, 216000, 216005);
		// The first multiplier replaces 1, the next adds to it.
		Assert.Equal((BigDouble)5, lot.currentRoundProfit.Value);
		game.Run("click " + Boosters + "GlobalMultiplierItem(Clone)/BuyButton");
		Assert.Equal(2, game.Player.CityGlobalMultiplier.Value);
		Assert.Equal((BigDouble)10, lot.currentRoundProfit.Value);
		game.Run("click " + Boosters + "GlobalMultiplierItem(Clone)/BuyButton");
		// The second multiplier adds 2 to make 4, which the item text reports as "now x4".
		Assert.Equal(4, game.Player.CityGlobalMultiplier.Value);
		Assert.Equal("All profits x2 (now x4)", game.Text(Boosters + "GlobalMultiplierItem(Clone)/DescText"));
		Assert.Equal(50, game.Player.Gems.Value);
		before = Profit(lot);
		game.Run("click " + Boosters + "AddToHoursItem(Clone)/BuyButton");
		game.Run("click " + Boosters + "AddToDaysItem(Clone)/BuyButton");
		// The 20-gem hour skip goes through; the day skip, 70 gems short, opens NotEnoughGems and
		// spends nothing, leaving 30.
		Assert.Equal(30, game.Player.Gems.Value);
		Assert.Equal(Menu.NotEnoughGems, game.Get<UIState>().MenuOpen.Value);
		Assert.Equal("You need 70 more gems", game.Text("Main/Menus/NotEnoughGems/NotEnoughGemsManager/MissingGemsText"));
		// Only the hour skip ran, now at x4: 3600 rounds × 5 coins × 4 = 72000.
		Assert.InRange(Profit(lot) - before, 72000, 72020);
	}

	[Fact]
	public void AnUnpaidPurchaseBlocksTheShopUntilTheStoreAnswersAndAddsNoGems()
	{
		var game = Started();
		var ui = game.Get<UIState>();
		// Waits until the store prices have loaded into the first pack.
		game.Until(() => game.Text(Pack + "/PurchasePriceText") == "$0.99");
		var gems = game.Player.Gems.Value;
		game.Run("call " + Pack + " IAPShopItem.Buy");
		// Buy blocks the UI until the store answers; without the paid flag, the answer after 1.5 s
		// is a failure.
		Assert.Equal(Menu.BlockingPopUp, ui.MenuOpen.Value);
		Engine.Run(1.5f);
		Assert.Equal(Menu.None, ui.MenuOpen.Value);
		Assert.Equal("The purchase was not completed", game.Text(Banner));
		Assert.Equal(gems, game.Player.Gems.Value);
		Assert.Equal(0, game.Player.PurchasesMade.Value);
	}

	[Fact]
	public void APaidPurchaseAddsItsGemsOnceAndAReceiptThatDoesNotValidateIsNotCounted()
	{
		var game = Started();
		game.Until(() => game.Get<IAPService>().ProductDataFetched.Value);
		var gems = game.Player.Gems.Value;
		// The flag makes the next store purchase succeed.
		UnityPurchasing.NextPurchasePaid = true;
		game.Run("call " + Pack + " IAPShopItem.Buy");
		Engine.Run(1.5f);
		Assert.Equal(gems + 100, game.Player.Gems.Value);
		Assert.Equal("You got 100 gems!", game.Text(Banner));
		Assert.Equal(1, game.Player.PurchasesMade.Value);
		// A purchase delivered with a forged receipt completes but is not validated: no purchase
		// is counted and no revenue is reported.
		var store = new UnityIAPs(game.Get<IAPService>(), IAPService.Items);
		var product = new Product { definition = new ProductDefinition("com.selnevan.city.iap1", ProductType.Consumable),
			receipt = "{\"Store\":\"GooglePlay\",\"Payload\":\"{}\",\"Signature\":\"forged\"}" };
		store.ProcessPurchase(new PurchaseEventArgs(product));
		Engine.Run(1);
		// The count stays at 1 because the forged receipt fails validation.
		Assert.Equal(1, game.Player.PurchasesMade.Value);
	}

	[Fact]
	public void QuickBuyOffersTheSmallestPackThatCoversTheMissingGems()
	{
		var game = Started();
		var runner = game.Get<NotEnoughGemsRunner>();
		game.Until(() => game.Get<IAPService>().ProductDataFetched.Value);
		// Each pair is missing gems → pack offered: the smallest pack that covers the shortfall,
		// or the largest, 1200, when none covers 5000.
		foreach (var pair in new[] { new[] { 30, 100 }, new[] { 101, 550 }, new[] { 550, 550 }, new[] { 1000, 1200 }, new[] { 5000, 1200 } })
		{
			runner.NotEnoughGems(pair[0]);
			game.Run("frames 2");
			Assert.Equal(Menu.NotEnoughGems, game.Get<UIState>().MenuOpen.Value);
			Assert.Equal(pair[1].ToString(), game.Text("Main/Menus/NotEnoughGems/NotEnoughGemsManager/GemAmount"));
		}
		var gems = game.Player.Gems.Value;
		UnityPurchasing.NextPurchasePaid = true;
		// QuickBuy buys the pack last offered, the 1200 one.
		game.Run("call Main/Menus/NotEnoughGems/NotEnoughGemsManager NotEnoughGemsManager.QuickBuy");
		Engine.Run(3);
		Assert.Equal(gems + 1200, game.Player.Gems.Value);
	}
}
