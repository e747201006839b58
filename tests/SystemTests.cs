/*
 * Drives the headless game through its platform features: reminder notifications, achievements,
 * the review prompt, sound and language settings, saving and reloading, the back key and analytics
 * events. Effects are read from static logs: scheduled notifications, reported achievements and
 * logged events. Several tests pause to save, then build a second game from game.Data to check
 * what survives a reload. Static switches such as the engine version, the system language, the
 * quit flag and a failing config channel are restored in finally blocks, so later tests see the
 * defaults.
 */
using System.Linq;
using Area730.Notifications;
using GooglePlayGames;
using UnityEngine;
using Xunit;
using Zenject;

/// <summary>
/// Issues 33, 35, 36 and 37: notifications and achievements; the review prompt, the settings and
/// the language; saving, menus and the back key, the debug menu; analytics events.
/// </summary>
public class SystemTests
{
	/// <summary>
	/// Records the value of the last audio event it receives, and holds -1 until one arrives. Every
	/// event is cast to AudioEvent.
	/// </summary>
	class Listener : IEventListener
	{
		public float Value = -1;
		public bool HandleEvent(IEvent evt) { Value = ((AudioEvent)evt).Value; return true; }
	}

	/// <summary>
	/// Grants exactly the lot's unlock price in gold, then clicks its unlock overlay, so each
	/// unlock leaves the money where it was.
	/// </summary>
	static void Unlock(Game game, int lot)
	{
		game.Get<GameService>().AddFundsGold(game.Lot(lot).ConstructUnlockPrice.Value);
		game.Run("click Main/City/Unlock/Lot" + lot + "/UnlockOverlay(Clone)");
	}

	[Fact]
	public void PauseSchedulesRemindersFromTheGameStateOnceAllowedAndResumeCancelsThem()
	{
		var game = new Game();
		var loc = game.Get<LocalizationService>();
		// Before permission is requested, pausing schedules nothing.
		game.Run("pause");
		Assert.Empty(AndroidNotifications.Scheduled);
		game.Run("resume");
		game.Run("call Main/HUD/NotificationManager NotificationManager.RequestPermissionForNotifications");
		Assert.False(Program.Find("Main/HUD/NotificationManager/NotifyTaxBreaksButton").activeSelf);

		// No gold to come, nothing affordable and no friends: every slot gets the generic text; a
		// running tax break adds the deliveries reminder 30 s before it ends.
		foreach (var runner in game.Get<GameService>().EconomyRunners.Values) runner.myState.AccumulatedProfit.Value = 0;
		game.Player.TaxbreakTimer.Value = 3600;
		game.Run("pause");
		// Sorting by delay puts the deliveries reminder first, because 3600 s less the 30 s margin
		// is shorter than eight hours.
		var scheduled = AndroidNotifications.Scheduled.OrderBy(n => n.Delay).ToList();
		Assert.Equal(new[] { 3570.0, 8 * 3600, 24 * 3600, 48 * 3600 }, scheduled.Select(n => n.Delay.TotalSeconds));
		Assert.Equal(loc.Text("notif.deliveries"), scheduled[0].Body);
		Assert.All(scheduled.Skip(1), n => Assert.Equal(loc.Text("notif.generic"), n.Body));
		// Resuming removes every scheduled reminder.
		game.Run("resume");
		Assert.Empty(AndroidNotifications.Scheduled);
	}

	[Fact]
	public void AnAchievementReachedIsSavedAndReportedToPlayGames()
	{
		// The reported list is static, so it is cleared to hold only this test's reports.
		PlayGamesPlatform.ReportedAchievements.Clear();
		var game = new Game();
		Unlock(game, 2);
		Unlock(game, 3);
		Assert.Equal(new[] { "ach_open_3" }, game.Player.UnlockedAchievementIDs);
		// Each unlock is reported at once, the first one too.
		Assert.Equal(new[] { "ach_open_3" }, PlayGamesPlatform.ReportedAchievements);
		Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent Achievement_Unlocked {Achievement_Name=ach_open_3,"));
		// Adding 100000 gold earns the second achievement, which is reported after the first.
		game.Get<GameService>().AddFundsGold(100000);
		Assert.Equal(new[] { "ach_open_3", "ach_earn_100k" }, PlayGamesPlatform.ReportedAchievements);
		Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent Achievement_Unlocked {Achievement_Name=ach_earn_100k,"));
		game.Run("pause");
		// Reloading from the saved data reports nothing more, so saved achievements are not sent
		// again.
		new Game(game.Data);
		Assert.Equal(new[] { "ach_open_3", "ach_earn_100k" }, PlayGamesPlatform.ReportedAchievements);
	}

	[Fact]
	public void TheReviewPopupOpensAtTheReviewCountsAndEachAnswerIsKept()
	{
		var game = new Game();
		var ui = game.Get<UIState>();
		// With five buildings erected, the first unlock leaves no menu open and the second opens
		// the review popup.
		game.Player.BuildingsErected.Value = 5;
		Unlock(game, 2);
		Assert.Equal(Menu.None, ui.MenuOpen.Value);
		Unlock(game, 3);
		Assert.Equal(Menu.ReviewPopup, ui.MenuOpen.Value);
		// The needs-improvement answer is kept: even at 16 buildings, a further unlock does not
		// ask again.
		game.Run("call Main/Menus/ReviewPopup/ReviewPopupManager ReviewPopupManager.NeedsImprovement");
		game.Run("back");
		game.Player.BuildingsErected.Value = 16;
		Unlock(game, 4);
		Assert.Equal(Menu.None, ui.MenuOpen.Value);

		// A new version asks again, unless the answer was that the game needs improvement.
		var version = Engine.Version;
		try
		{
			Engine.Version = "9.9";
			// A new service checks the saved review state against the current version.
			SceneContainer.Current.Instantiate<ReviewAppService>();
			Assert.Equal(BaseData.ReviewStates.NeedsImprovement, game.Player.ReviewState.Value);
			// Reviewing sets HasReviewed and logs a promo action that opens the store.
			game.Run("call Main/Menus/ReviewPopup/ReviewPopupManager ReviewPopupManager.ReviewGame");
			Assert.True(game.Player.HasReviewed.Value);
			Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent X_Promo_Action {ActionType=OpenStore, Target=BUILDAWAY,"));
			Engine.Version = "9.10";
			// Another version change brings the state back to Pending, even after a review.
			SceneContainer.Current.Instantiate<ReviewAppService>();
			Assert.Equal(BaseData.ReviewStates.Pending, game.Player.ReviewState.Value);
		}
		finally { Engine.Version = version; }
	}

	[Fact]
	public void TheSoundToggleMutesSoundsTellsTheAudioAndIsSaved()
	{
		var game = new Game();
		var sounds = new Listener();
		// The listener on the Sounds channel receives the new volume, which muting sets to 0 while
		// music stays on.
		AudioController.Instance.RegisterListener(sounds, "Sounds");
		game.Run("click Main/HUD/SettingsPopupManager/SoundToggle");
		game.Run("frames 2");
		Assert.False(game.Player.SoundsOn.Value);
		Assert.True(game.Player.MusicOn.Value);
		Assert.Equal(0, sounds.Value);
		game.Run("pause");
		// After the reload the toggles show mute states: SoundToggle is on with sounds off, and
		// MusicToggle is off with music on.
		new Game(game.Data);
		Assert.True(Program.Find("Main/HUD/SettingsPopupManager/SoundToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
		Assert.False(Program.Find("Main/HUD/SettingsPopupManager/MusicToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
	}

	[Fact]
	public void TheLanguageIsTheSavedOneElseTheDevicesElseEnglishAndAChangeReloadsMain()
	{
		var game = new Game();
		var loc = game.Get<LocalizationService>();
		try
		{
			// With no language saved, the device's German is used. A saved English then wins over
			// the device.
			Application.systemLanguage = SystemLanguage.German;
			Assert.Equal("German", loc.Language());
			game.Player.Language = "English";
			Assert.Equal("English", loc.Language());
			Application.systemLanguage = SystemLanguage.French;
			// An unknown saved language falls back to English, not to the device's French.
			game.Player.Language = "Klingon";
			Assert.Equal("English", loc.Language());
		}
		finally { Application.systemLanguage = SystemLanguage.English; }

		// Changing the language reloads the main scene. The wait ends once the game has started
		// again with a new LocalizationService.
		game.Run("call Main/HUD/DebugManager DebugManager.ChangeLanguage German");
		game.Until(() => game.Started && game.Get<LocalizationService>() != loc);
		Assert.Equal("Neuling", game.Text("Main/HUD/PlayerXPManager/LevelTitle"));
		// The chosen language is also written to the save.
		Assert.Equal("German", game.Get<SaveLoad>().Load().Language);
	}

	[Fact]
	public void PauseSavesTheGameAndADebugBuildCanResetIt()
	{
		var game = new Game();
		Unlock(game, 2);
		game.Get<GameService>().AddFundsGold(1234);
		Assert.False(Program.Find("Main/HUD/DebugManager/DebugButton").activeSelf);
		game.Run("pause");

		// The settings the config channel served last, now with DebugBuild, while it is down.
		new StringCache().Cache("Settings", "{\"DebugBuild\": true, \"CloudSyncUrl\": \"" + Scenes.CloudSyncUrl + "\"}");
		ConfigChannelServer.Failing = true;
		try
		{
			var again = new Game(game.Data);
			// The 1234 gold shows as 1.23K after the reload, and lot 2 is still unlocked.
			Assert.Equal("1.23K", again.Text("Main/HUD/PlayerMoneyText"));
			Assert.True(again.Lot(2).myState.Active.Value);
			Assert.True(Program.Find("Main/HUD/DebugManager/DebugButton").activeSelf);
			// Resetting the save restarts the game. The wait ends when it runs again with no
			// money.
			again.Run("call Main/HUD/DebugManager DebugManager.ResetSave");
			again.Until(() => again.Started && again.Player.Money.Value == 0);
			Assert.False(again.Lot(2).myState.Active.Value);
		}
		finally { ConfigChannelServer.Failing = false; }
	}

	[Fact]
	public void TheBackKeyClosesTheOpenMenuThenTheParentMenuThenOffersToQuit()
	{
		var game = new Game();
		var ui = game.Get<UIState>();
		// With a menu open over a parent menu, back first closes the menu, logged with the
		// close-button reason, and then the parent.
		game.Run("call Main/HUD HudManager.OpenParentMenu TownUpgrades");
		game.Run("call Main/HUD HudManager.OpenMenu TaxBreaks");
		Assert.True(Program.Find("Main/Menus/TaxBreaks").activeSelf);
		game.Run("back");
		Assert.Equal(Menu.None, ui.MenuOpen.Value);
		Assert.Equal(Menu.TownUpgrades, ui.ParentMenuOpen.Value);
		Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent Menu_Closed {Menu=TaxBreaks, ReasonClosed=CloseButton,"));
		game.Run("back");
		Assert.Equal(Menu.None, ui.ParentMenuOpen.Value);

		game.Run("click Main/HUD/PlantingTogglingManager/ConstructToggle");
		Assert.Equal(Menu.Construct, ui.MenuOpen.Value);
		game.Run("back");
		Assert.Equal(Menu.None, ui.MenuOpen.Value);
		// Closing the construct menu with back also turns its toggle off.
		Assert.False(Program.Find("Main/HUD/PlantingTogglingManager/ConstructToggle").GetComponent<UnityEngine.UI.Toggle>().isOn);
		// Toggled open and closed again, the menu is closed and the back key offers to quit.
		game.Run("click Main/HUD/PlantingTogglingManager/ConstructToggle");
		game.Run("click Main/HUD/PlantingTogglingManager/ConstructToggle");

		// Twice, so the popup's own back button has started by then.
		for (int i = 0; i < 2; i++)
		{
			game.Run("back");
			Assert.Equal(Menu.AndroidQuitPopup, ui.MenuOpen.Value);
			if (i == 0) game.Run("back");
		}
		try
		{
			// Quitting raises the static quit flag and saves with app_quit as the saver. The flag
			// is reset in finally.
			game.Run("click Main/Menus/AndroidQuitPopup/QuitButton");
			Assert.True(Engine.QuitRequested);
			Assert.Equal("app_quit", game.Get<SaveLoad>().Load().LastSavedBy);
		}
		finally { Engine.QuitRequested = false; }
	}

	[Fact]
	public void GameActionsAndTheSessionStartReachTheAnalyticsWithTheirParameters()
	{
		// The events and the session flag are static. Clearing them lets the new game start and
		// log a session as on a first launch.
		AnalyticsLog.Events.Clear();
		AnalyticsService.flurryInitialized = false;
		var game = new Game();
		Assert.Contains("Flurry.StartSession", AnalyticsLog.Events.Select(e => e.Split(' ')[0]));
		Assert.Contains("Tune.MeasureSession ", AnalyticsLog.Events);
		Assert.Contains("Flurry.LogUserID " + game.Player.playerId, AnalyticsLog.Events);
		// A fresh save logs a session with an empty last saver and zero time since the last
		// session.
		Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent Session_Started {LastSavedBy=, DaysSinceLastSession=0, HoursSinceLastSession=0, Purchases=0, Logged_FB=False, Player_Level=1}"));

		Unlock(game, 2);
		Assert.Contains("Flurry.LogEvent Plot_Unlocked {PlotID=2, BuildingPlaced=Bsns_Bakery, Purchases=0, Logged_FB=False, Player_Level=1}", AnalyticsLog.Events);
		// The latest plot-unlocked tracking event counts two unlocked plots and one building
		// erected.
		var omniata = AnalyticsLog.Events.Last(e => e.StartsWith("Omniata.TrackOm Plot_Unlocked"));
		Assert.Contains("Current_Plots_Unlocked=2,", omniata);
		Assert.Contains("Buildings_Erected=1,", omniata);
		Assert.Contains("Plot_Unlocked 0 fb_level=0", Facebook.Unity.FB.LoggedEvents);

		// 80 experience reaches player level 3, which is logged as a level-up.
		game.Player.Experience.Value = 80;
		Assert.Contains(AnalyticsLog.Events, e => e.StartsWith("Flurry.LogEvent Level_Up {Purchases=0, Logged_FB=False, Player_Level=3}"));
	}
}
