/*
 * Exercises social features end to end through a Facebook client whose outcomes the tests steer
 * (FB.FailNextLogin, network on/off, and away to move the clock). It covers login and logout with
 * the friend-invite profit bonus, the mailbox's received and sent gifts with their cooldown, and
 * the cloud save shared between devices. LoggedIn is the common start: it creates a game on a
 * given data folder, records which button asked for the login so the game can route there
 * afterwards, logs in, and waits for the playing friends. Data folders outlive a Game, so pausing
 * one game and starting another on the same folder acts as a restart. The cloud tests give two
 * devices sibling folders under one parent, whose "cloud" folder holds the shared save.
 */
using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using TheNextFlow.UnityPlugins;
using UniRx;
using UnityEngine;
using Xunit;

/// <summary>
/// Issues 30, 31 and 32: the Facebook login and the population bonus, the mailbox, and the cloud
/// save, in save folders of the tests' own (the stand-in's user has 5 friends, 3 of whom play; Alice
/// has sent two gifts, Bruno one).
/// </summary>
public class SocialTests
{
	/// <summary>
	/// Prefix for calling FacebookManager methods by name; the method and its argument are
	/// appended.
	/// </summary>
	const string Fb = "call Main/HUD/FacebookManager FacebookManager.";

	static Game LoggedIn(string data = null, string from = "MailboxPopup")
	{
		var game = new Game(data);
		// The button named here decides which menu opens after a successful login.
		game.Run(Fb + "SetLoginButtonClicked " + from);
		game.Run(Fb + "Login");
		// Three is the number of friends who already play, so the wait ends only once all of them
		// are loaded.
		game.Until(() => game.Get<FacebookService>().PlayerDataFetched.Value && game.Player.FBPlayers.Count == 3);
		return game;
	}

	static string Banners(Game game) { return game.Run("show Main/HUD/NotificationBannerPoolTransform"); }

	// Issue 30

	[Fact]
	public void LoginFetchesTheFriendsInvitingRaisesTheProfitBonusAndLogoutEndsIt()
	{
		var game = LoggedIn(from: "Population");
		Assert.Equal(Menu.Population, game.Get<UIState>().MenuOpen.Value);
		Assert.Contains("Connected to Facebook", Banners(game));
		Assert.Equal(3, game.Player.FBPlayers.Count);
		// The friends' pictures are cached as PNG files in the game's data folder.
		Assert.True(File.Exists(Path.Combine(game.Data, "100000000000013.png")));
		var lot = game.Lot();
		// Construction level 30 makes the profit large enough for a 4% rise to survive rounding.
		lot.myState.ConstructionLevel.Value = 30;
		var profit = lot.currentRoundProfit.Value.ToFloat();

		// The selector invites the two friends who don't play yet.
		game.Run(Fb + "Apprequest");
		game.Run("wait 1");
		Assert.Contains("2 friends invited!", Banners(game));
		Assert.Equal("2", game.Text("Main/HUD/FacebookManager/HUDPopulationAmount"));
		// Two invited friends give 4%, so 2% each, and the round profit becomes the old one ×
		// 1.04, rounded.
		Assert.Equal("4%", game.Text("Main/HUD/FacebookManager/CurrentProfitBoostAmount"));
		Assert.Equal(Math.Round(profit * 1.04), lot.currentRoundProfit.Value.ToFloat());
		Assert.True(game.Shown("Main/City/SocialCar1"));
		// Inviting an invited friend again counts no one new.
		FB.AppRequest("again", new[] { game.Player.FBPlayers.Values.First(p => p.Invited).Id }, null, "invite", "", game.Get<FacebookService>().AppRequestDelegate);
		game.Run("wait 1");
		// FriendsInvited stays 2 because an already-invited id counts only once.
		Assert.Equal(2, game.Player.FriendsInvited.Value);

		game.Run("call Main/HUD/SettingsPopupManager SettingsPopupManager.FacebookLogOut");
		Assert.Contains("Logged out of Facebook", Banners(game));
		Assert.Equal("0%", game.Text("Main/HUD/FacebookManager/CurrentProfitBoostAmount"));
		// Logging out removes the bonus and restores the profit from before the invites.
		Assert.Equal(profit, lot.currentRoundProfit.Value.ToFloat());
		Assert.True(game.Shown("Main/HUD/FacebookManager/FacebookLoginButton"));

		// Signing in again routes to the last button's menu once.
		var closes = 0;
		// Skip(1) drops the first notification, so closes counts only the closes after this point.
		game.Get<UIState>().MenuCloses.Skip(1).Subscribe(_ => closes++);
		game.Run(Fb + "SetLoginButtonClicked MailboxPopup");
		game.Run(Fb + "Login");
		game.Run("wait 1");
		Assert.Equal(Menu.MailboxPopup, game.Get<UIState>().MenuOpen.Value);
		// Exactly one close: the routing opens MailboxPopup once.
		Assert.Equal(1, closes);
	}

	[Fact]
	public void AFailedLoginRoutesNowhereAnotherAccountDropsTheFriendsAndTheBonusIsCapped()
	{
		var game = new Game();
		// The next login fails, so there is no routing and the login button stays shown.
		FB.FailNextLogin = true;
		game.Run(Fb + "SetLoginButtonClicked Population");
		game.Run(Fb + "Login");
		game.Run("wait 1");
		Assert.False(game.Get<FacebookService>().IsLoggedToFacebook.Value);
		Assert.NotEqual(Menu.Population, game.Get<UIState>().MenuOpen.Value);
		Assert.True(game.Shown("Main/HUD/FacebookManager/FacebookLoginButton"));

		// A stored id for a different account makes the next login discard the saved friends, here
		// the extra player "1".
		game.Player.FBId.Value = "another account";
		game.Player.FBPlayers.Add("1", new FBPlayer("1", "Stranger", true, true));
		game.Run(Fb + "Login");
		game.Until(() => game.Get<FacebookService>().PlayerDataFetched.Value);
		Assert.False(game.Player.FBPlayers.ContainsKey("1"));

		// A second invite finds no one left to invite: the cancelled selector changes nothing.
		game.Run(Fb + "Apprequest");
		// The first invite takes the two friends who don't play; the second finds no one, so the
		// count stays 2.
		game.Run(Fb + "Apprequest");
		game.Run("wait 1");
		Assert.Equal(2, game.Player.FriendsInvited.Value);
		game.Player.FriendsInvited.Value = 1000;
		// 1000 invites would exceed the cap, so the bonus is clamped to MaxFriendBonusX.
		Assert.Equal(game.Get<GameSettings>().MaxFriendBonusX, game.Get<FacebookService>().CurrentProfitBonus.Value);
	}

	// Issue 31

	[Fact]
	public void OpeningAllGiftsRewardsConsumesTheRequestsAndGiftsBack()
	{
		var game = LoggedIn();
		var gifting = game.Get<GiftingService>();
		// Three pending gifts: one from the developer and one from each of two friends.
		Assert.Equal("3", game.Text("Main/Menus/GiftingManager/GiftButtonCounter"));
		Assert.Equal(new[] { "Dev", "Alice Sample", "Bruno Sample" }, gifting.ReceiveItems.Select(i => i.Gift.FromName));
		int rewards = 0;
		gifting.GiftRewardGiven.Subscribe(_ => rewards++);

		game.Run("call Main/Menus/GiftingManager GiftingManager.OpenAllGifts");
		// OpenAllGifts works through the gifts in turn; the wait ends when the list is empty and
		// no request is blocking.
		game.Until(() => gifting.ReceiveItems.Count == 0 && !gifting.BlockingState.Value);
		Assert.Equal(3, rewards);
		Assert.Equal(3, game.Player.LifeTimeGiftsOpened);
		Assert.True(game.Shown("Main/Menus/MailboxPopup/NoNewMailItem"));
		// Fetching the requests again finds none, because opening consumed them.
		game.Get<FacebookService>().GetAllRequests();
		game.Until(() => game.Get<FacebookService>().GiftsFetched.Value);
		Assert.Empty(game.Get<FacebookService>().GetGifts());
		// Alice and Bruno got a gift back, so only Chen can be sent one.
		Assert.Equal(2, game.Player.LifeTimeGiftsSent);
		Assert.Equal(new[] { "Chen Sample" }, gifting.SendItems.Select(i => i.GiftItm.ToName));

		// Gifts are drawn by the table's weights: love and hours 5 each of the 30 left once
		// suitcases are drawn again.
		var draws = Enumerable.Range(0, 50000).Select(_ => gifting.RandomizeGift().reward.Type).ToList();
		Assert.InRange(draws.Count(t => t == RewardType.multiplyLove || t == RewardType.addToHours) / 50000.0, 0.323, 0.343);
	}

	[Fact]
	public void AGiftFailsOfflineAndTheDeveloperGiftOpensOnlyOnce()
	{
		var game = LoggedIn();
		var gifting = game.Get<GiftingService>();
		game.Run("call Main/HUD HudManager.OpenMenu MailboxPopup");
		// The finally turns the network back on even if an assertion fails, so the steps after it
		// run online.
		try
		{
			game.Run("network off");
			// Just over a second offline lets the mailbox notice the lost connection and show
			// NoConnection.
			game.Run("wait 1.1");
			Assert.True(game.Shown("Main/Menus/MailboxPopup/NoConnection"));
			var alice = gifting.ReceiveItems.First(i => i.Gift.FromName == "Alice Sample");
			alice.OpenOne();
			// A failed open is marked on the item and releases the blocking state rather than
			// leaving the mailbox locked.
			Assert.True(alice.FailedToOpen);
			Assert.False(gifting.BlockingState.Value);
			Assert.Contains("Connection error", Banners(game));
			// Sending to all is refused offline too: nothing is sent.
			game.Run("call Main/Menus/GiftingManager GiftingManager.SendGiftAllFriends");
			game.Run("wait 1");
			Assert.Equal(0, game.Player.LifeTimeGiftsSent);
		}
		finally { game.Run("network on"); }

		game.Run("call Main/Menus/MailboxPopup/ReceiveGiftTransform/DeveloperGift(Clone) GiftMenuItem.OpenOne");
		game.Until(() => gifting.ReceiveItems.Count == 2 && !gifting.BlockingState.Value);
		// The developer gift's id is recorded, which keeps it from being offered again.
		Assert.Equal(new[] { "dev_1" }, game.Player.DevGiftsOpened);
		// pause saves the game, so the new game on the same folder loads DevGiftsOpened.
		game.Run("pause");
		var again = LoggedIn(game.Data);
		Assert.Equal(2, again.Get<GiftingService>().ReceiveItems.Count);
		Assert.DoesNotContain(again.Get<GiftingService>().ReceiveItems, i => i.Gift.SenderType == GiftSenderType.Dev);
	}

	[Fact]
	public void SendingAGiftRecordsTheRequestAndHoldsTheFriendBackForTheCooldown()
	{
		var game = LoggedIn();
		var gifting = game.Get<GiftingService>();
		// Waits until all three friends are offered before sending.
		game.Until(() => gifting.SendItems.Count == 3);
		game.Run("call Main/Menus/MailboxPopup/SendGiftTransform/SendGiftListItem(Clone) SendGiftMenuItem.Gift");
		game.Until(() => gifting.SendItems.Count == 2 && !gifting.BlockingState.Value);
		Assert.Contains("Gift sent!", Banners(game));
		// The recorded request in the data folder names the sender, the recipient and the
		// surprisegift data.
		Assert.Contains("\"from\":\"100000000000001\",\"to\":\"100000000000011\",\"data\":\"surprisegift\"",
			File.ReadAllText(Path.Combine(game.Data, "facebook-standin.json")));

		game.Run("call Main/Menus/GiftingManager GiftingManager.SendGiftAllFriends");
		game.Until(() => gifting.SendItems.Count == 0 && !gifting.BlockingState.Value);
		Assert.Equal(3, game.Player.LifeTimeGiftsSent);
		// After 82800 s (23 h) no friend is back yet; another 3600 s makes 86400 s, a full day,
		// and all three return.
		game.Run("away 82800");
		game.Run("wait 1");
		Assert.Empty(gifting.SendItems);
		game.Run("away 3600");
		game.Until(() => gifting.SendItems.Count == 3);
	}

	[Fact]
	public void TheDailyPopupOpensTheSendTabOncePerCooldown()
	{
		var game = LoggedIn();
		// The daily popup gives way to the daily-double ad while that is available.
		game.Get<SessionStartPopups>().DailyAdAvailable.Value = false;
		// 90000 s away is more than a day, so on return the mailbox opens on the send tab.
		game.Run("away 90000");
		Assert.Equal(Menu.MailboxPopup, game.Get<UIState>().MenuOpen.Value);
		Assert.True(Program.Find("Main/Menus/MailboxPopup/SendboxToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
		game.Get<UIState>().MenuOpen.Value = Menu.None;
		// 3700 s later the cooldown has not run again, so nothing opens.
		game.Run("away 3700");
		Assert.Equal(Menu.None, game.Get<UIState>().MenuOpen.Value);
	}

	// Issue 32

	static CloudSyncPopupManager SyncPopup(Game game)
	{
		// Waits until the popup is ready to sync before its manager is used.
		game.Until(() => game.Shown("Main/Menus/CloudSyncPopup/CloudSyncPopupManager/ReadyToSync"));
		return Program.Find("Main/Menus/CloudSyncPopup/CloudSyncPopupManager").GetComponent<CloudSyncPopupManager>();
	}

	[Fact]
	public void KeepingTheLocalGameUploadsItAndTheOtherDeviceAdoptsItAtStart()
	{
		// NewFolder gives a fresh parent for both devices' data folders and their shared cloud
		// folder.
		var devices = Game.NewFolder();
		var b = LoggedIn(Path.Combine(devices, "b"));
		// Pausing device b saves its game and uploads it to the cloud folder.
		b.Run("pause");
		// Logging in from Population finds the other device's cloud save: a conflict.
		var a = LoggedIn(Path.Combine(devices, "a"), "Population");
		SyncPopup(a);
		Assert.Equal("Level 01", a.Text("Main/Menus/CloudSyncPopup/CloudSyncPopupManager/CloudXp"));
		// Keeping the local game uploads it, then follows the login routing to Population.
		a.Run("call Main/Menus/CloudSyncPopup/CloudSyncPopupManager CloudSyncPopupManager.ConfirmLocalProgress");
		a.Until(() => a.Get<UIState>().MenuOpen.Value == Menu.Population);
		a.Player.Money.Value = 1234;
		// This pause uploads the 1234 money.
		a.Run("pause");

		b = new Game(b.Data);
		// Restarted, device b adopts the cloud game, and 1234 shows as 1.23K.
		b.Until(() => b.Started && b.Text("Main/HUD/PlayerMoneyText") == "1.23K");
	}

	[Fact]
	public void ASecondDevicesOwnProgressConflictsAtStartAndTakingTheCloudGameReloadsIt()
	{
		var devices = Game.NewFolder();
		var b = LoggedIn(Path.Combine(devices, "b"));
		// 77 gems mark b's game so it can be recognized after the reload.
		b.Player.Gems.Value = 77;
		b.Run("pause");
		var a = LoggedIn(Path.Combine(devices, "a"));
		// Its plain upload is refused; at the next start its local save is newer than its last upload.
		a.Run("pause");
		a = new Game(a.Data);
		var popup = SyncPopup(a);
		Assert.Equal("Level 01", a.Text("Main/Menus/CloudSyncPopup/CloudSyncPopupManager/LocalXp"));
		// Taking the cloud game reloads a with b's 77 gems.
		popup.ConfirmCloudProgress();
		a.Until(() => a.Started && a.Player.Gems.Value == 77);
		Assert.Equal("77", a.Text("Main/HUD/PlayerGemsText"));
		// The town hall's waiting round comes over as it was, with no round added.
		a.Run("frames 5");
		// The five frames give the game the chance to add a round; the profit must still be 1.
		Assert.Equal((Big.BigDouble)1, a.Lot().myState.AccumulatedProfit.Value);
	}

	[Fact]
	public void ACloudSaveOfANewerFileVersionBringsUpTheForceUpdateDialogAtStart()
	{
		var b = LoggedIn(Path.Combine(Game.NewFolder(), "b"));
		b.Run("pause");
		// The only file in the shared cloud folder is b's upload.
		var file = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(b.Data), "cloud")).Single();
		// Raising SaveFileVersion from 1 to 2 makes the cloud save newer than this build reads.
		File.WriteAllText(file, File.ReadAllText(file).Replace("\"SaveFileVersion\":1", "\"SaveFileVersion\":2"));
		b = new Game(b.Data);
		b.Run("wait 1");
		// A native dialog opens instead of a sync conflict, and PressButton dismisses it.
		Assert.NotNull(MobileNativePopups.Open);
		Assert.False(b.Player.CloudSyncConflict.Value);
		MobileNativePopups.PressButton();
	}
}
