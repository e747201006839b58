/*
 * Sends game analytics events. Zenject calls Initialize, which subscribes to many observables on
 * the injected services, and each emission becomes a trackEvent call. trackEvent adds player and
 * game-state parameters to the event's dictionary, then sends it to Flurry, Omniata and Facebook
 * and writes it to the Unity log. All subscriptions are tied to the injected root GameObject.
 */
using UnityEngine;
using UniRx;
using System;
using Big;
using Zenject;
using System.Collections.Generic;
using System.Linq;

public class GameAnalytics : IInitializable
{

	[Inject]
	FacebookService FBService;
	[Inject]
	BaseData Data;
	[Inject]
	GameService game;
	[Inject]
	SessionService sessionService;
	[Inject]
	GiftingService giftingService;
	[Inject]
	IAPService IAPs;
	[Inject]
	TutorialRunner tutorialGoals;
	[Inject]
	AdService Ads;
	[Inject]
	SuitcaseRunner suitcases;
	[Inject]
	UIState uiState;
	/// <summary>
	/// AddTo(root) ties every subscription below to this GameObject, so all of them are disposed
	/// when it is destroyed.
	/// </summary>
	[Inject("Root")]
	GameObject root;
	[Inject]
	PlayerXpRunner PlayerXp;

	/// <summary>
	/// This runs after injection, so every field used by the subscriptions is already set.
	/// </summary>
	public void Initialize ()
	{
		Debug.Log("Analytics Subscribing to Obervables...");
		SubscribeToObservables();
	}

	/// <summary>
	/// This changes the caller's dictionary in place. Dictionary.Add throws if the caller already
	/// used one of the added keys, such as "Purchases" or "Session_Number". Passing the same
	/// dictionary twice also throws.
	/// </summary>
	public void trackEvent(string key, Dictionary<string, string> parameters, float FBParam = 0)
	{
		// At the Flurry call the dictionary holds only the caller's keys and the three Flurry
		// keys. The global set is added afterwards, so Omniata receives both sets.
		addFlurryParameters(parameters);
		Analytics.Flurry.Instance.LogEvent(key, parameters);

		addGlobalParameters(parameters);
		OmniataSDK.Omniata.Instance.TrackOm(key, parameters);
		if(Facebook.Unity.FB.IsInitialized)
		{
			// Facebook gets only the key, FBParam as the value and a fixed fb_level of 0. None of
			// the string parameters are sent to it.
			var FBparams = new Dictionary<string, object>();
			FBparams.Add("fb_level", 0);
			Facebook.Unity.FB.LogAppEvent(key, FBParam, FBparams);
		}

		// Builds a log line such as "Level_Up[Purchases=2][Sound=True]".
		string parameterString = key;
		foreach(var pair in parameters)
		{
			parameterString = parameterString + "[" + pair.Key + "=" + pair.Value + "]";
		}
		Debug.Log(parameterString);
	}

	void addFlurryParameters(Dictionary<string, string> p)
	{
		p.Add("Purchases", game.Player.PurchasesMade.ToString());
		p.Add("Logged_FB", FBService.IsLoggedToFacebook.Value.ToString());
		p.Add("Player_Level", PlayerXp.PlayerLevel.Value.ToString());
	}

	void addGlobalParameters(Dictionary<string, string> p)
	{
		if(tutorialGoals.TutorialItem.Value == null)
			p.Add("FTUE_Stage", "None");
		else
			p.Add("FTUE_Stage", tutorialGoals.TutorialItem.Value.GoalData.ID.ToString());
		p.Add("FTUE_Stage_ID", game.Player.TutorialStep.Value.ToString());
		// Big numbers are logged only by their exponent, clamped at 0. An exponent of 12 logs
		// "12", and a negative exponent logs "0".
		p.Add("Current_Money", Mathf.Max((float)game.Player.Money.Value.exponent, 0f).ToString());
		p.Add("Current_Love", Mathf.Max((float)game.Player.Love.Value.exponent, 0f).ToString());
		p.Add("Current_Gems", game.Player.Gems.Value.ToString());
		p.Add("Lifetime_Money", Mathf.Max((float)game.Player.LifetimeMoney.Value.exponent, 0f).ToString());
		p.Add("Lifetime_Love", Mathf.Max((float)game.Player.LifetimeLove.Value.exponent, 0f).ToString());
		p.Add("Lifetime_Gems", game.Player.LifetimeGems.Value.ToString());
		p.Add("Buildings_Erected", game.Player.BuildingsErected.Value.ToString());
		p.Add("Cash_Upgrades", game.Player.CoinUpgrades.Value.ToString());
		p.Add("Love_Upgrades", game.Player.LoveUpgrades.Value.ToString());
		var unlockedLots = game.EconomyRunners.Values.Where(runner => runner.myState.Active.Value == true).Count();
		p.Add("Current_Plots_Unlocked", unlockedLots.ToString());
		// Any nonzero timer value counts as an active tax break.
		p.Add("TaxBreak_Active", game.Player.TaxbreakTimer.Value == 0 ? "false" : "true");
		p.Add("Online", (Application.internetReachability != NetworkReachability.NotReachable).ToString());
		p.Add("Sound", game.Player.SoundsOn.ToString());
		p.Add("Music", game.Player.MusicOn.ToString());
		p.Add("Session_Number", game.Player.SessionNumber.Value.ToString());
		p.Add("App_Version", Application.version);
		p.Add("Days_Retained", game.Player.DaysRetained.ToString());
		// Casting truncates the value. For example, 90 lifetime minutes logs Minutes_In_Lifetime
		// "90" and Hours_In_Lifetime "1".
		p.Add("Minutes_In_Session", ((int)TimeSpan.FromTicks(sessionService.TicksInCurrentSession()).TotalMinutes).ToString());
		p.Add("Minutes_In_Lifetime", ((int)TimeSpan.FromTicks(sessionService.TicksPlayedInLifetime()).TotalMinutes).ToString());
		p.Add("Hours_In_Lifetime", ((int)TimeSpan.FromTicks(sessionService.TicksPlayedInLifetime()).TotalHours).ToString());
		p.Add("Ads_Session", game.Player.AdsInSession.ToString());
		p.Add("Ads_Lifetime", game.Player.AdsInLifetime.ToString());
		if(FBService.GetFriendsPlayingGame() == null)
		{
			// "-1" means the friends list is null. It is kept apart from a real count of zero.
			p.Add("Friends_Playing", "-1");
		}else{
			p.Add("Friends_Playing", FBService.GetFriendsPlayingGame().Count.ToString());
		}
		p.Add("Friend_Population", FBService.FriendsInTheCity.Count.ToString());
		p.Add("Friends_Giftable", game.Player.FBPlayers.Count.ToString());
		p.Add("Friends_Invited", game.Player.FriendsInvited.Value.ToString());
		p.Add("Review_State", game.Player.ReviewState.Value.ToString());
		p.Add("Has_Reviewed", game.Player.HasReviewed.Value.ToString());
		p.Add("Notifications_Decided", game.Player.NotificationDecision.Value.ToString());

		// AppGenuine is left out entirely on platforms where the check is unavailable.
		if(Application.genuineCheckAvailable)
			p.Add("AppGenuine", Application.genuine.ToString());
		p.Add("FA_Installed", XPromoPlugin.checkForExternalApp("FARMAWAY").ToString());
		p.Add("MA_Installed", XPromoPlugin.checkForExternalApp("MINEAWAY").ToString());
		p.Add("X_Promoted_Game", game.settings.XPromotedApp);
		p.Add("Gifts_Waiting", FBService.m_gifts == null ? "0" : FBService.m_gifts.Count().ToString());
		p.Add("Lifetime_Gifts_Opened", game.Player.LifeTimeGiftsOpened.ToString());
		p.Add("Lifetime_Gifts_Sent", game.Player.LifeTimeGiftsSent.ToString());
		p.Add("Lifetime_Suitcases_Opened", game.Player.LifetimeSuitcases.Value.ToString());
	}

	void SubscribeToObservables()
	{
		// Reports each change of the lifetime money exponent, with the new exponent as the value.
		// Skip(1) drops the value present at subscription, so a change from 5 to 6 reports "6".
		game.Player.LifetimeMoney.Select(p => p.exponent).DistinctUntilChanged().Skip(1).Subscribe(exponent =>
			trackEvent("New_LTE_Digit",new Dictionary<string,string>(){{"LTE_Digit",exponent.ToString()}})
		).AddTo(root);
		// In this and the similar Skip(1) subscriptions below, the first value emitted on
		// subscribing is dropped, so only later changes are reported.
		game.Player.TutorialStep.Skip(1).Subscribe(_ => 
			trackEvent("FTUE_Stage_Done", new Dictionary<string, string>())
		).AddTo(root);
		PlayerXp.PlayerLevel.Skip(1).Subscribe(_ => 
			trackEvent("Level_Up", new Dictionary<string, string>())
		).AddTo(root);
		// Only the runners present at this point get subscriptions. Where(a => a).Skip(1) skips
		// the first true value, whether the plot was already active or was activated later. That
		// activation is reported as Plot_Unlocked, and each later activation counts as a prestige.
		game.EconomyRunners.ToList().ForEach(KVP => 
			KVP.Value.myState.Active.Where(a => a).Skip(1).Subscribe(a => 
				trackEvent("Prestige", new Dictionary<string,string>(){{"PlotID",KVP.Key.ToString()},{"BuildingPlaced",KVP.Value.myState.Building.Value.id}})
			).AddTo(root)
		);
		// Checks the first Active value. A plot already active maps to Never and is never
		// reported. An inactive plot reports only its first activation, after which Take(1)
		// completes the subscription.
		game.EconomyRunners.ToList().ForEach(KVP =>
			KVP.Value.myState.Active.Take(1).SelectMany(active => 
				active ? Observable.Never<bool>() : 
				KVP.Value.myState.Active.Where(a => a).Take(1)
			).Subscribe(a => 
					trackEvent("Plot_Unlocked", new Dictionary<string,string>(){{"PlotID",KVP.Key.ToString()},{"BuildingPlaced",KVP.Value.myState.Building.Value.id}})
			).AddTo(root)
		);
		game.GemTransactions.Subscribe(transaction => trackEvent("Gem_Transaction",transaction.asDictionary())).AddTo(root);
		IAPs.IAPStarted.Subscribe(iapStarted => trackEvent("IAP_Started",iapStarted.asDictionary())).AddTo(root);
		IAPs.IAPNotCompleted.Subscribe(iapNotComplete => trackEvent("IAP_Not_Complete", iapNotComplete.asDictionary())).AddTo(root);
		IAPs.IAPCompleted.Subscribe (iapComplete => trackEvent("IAP_Complete",iapComplete.asDictionary ())).AddTo(root);
		IAPs.IAPValidated.Subscribe (iapValidated => trackEvent("IAP_Validated",iapValidated.asDictionary ())).AddTo(root);
		uiState.MenuCloses.Subscribe(menuClosed => trackEvent("Menu_Closed",menuClosed.asDictionary())).AddTo(root);
		Ads.AdStarted.Subscribe(adStarted => trackEvent("Ad_Started",adStarted.asDictionary())).AddTo(root);
		Ads.AdsFailed.Subscribe(adFailed => trackEvent("Ad_Failed", adFailed.asDictionary())).AddTo(root);
		Ads.AdsWatched.Subscribe(adWatched => trackEvent("Ad_Watched", adWatched.asDictionary())).AddTo(root);
		// This takes the last element as the new ID, so a new achievement must be appended at the
		// end. A change to a count of 0 is not reported.
		game.Player.UnlockedAchievementIDs.ObserveCountChanged().Where(count => count > 0).Select(count => game.Player.UnlockedAchievementIDs[count-1]).Subscribe(id =>
			trackEvent("Achievement_Unlocked",new Dictionary<string,string>(){{"Achievement_Name",id.ToString()}})
		).AddTo(root);
        // The login state's value on subscribing is skipped, so each later change is reported as a
        // login callback result.
        FBService.IsLoggedToFacebook.Skip(1).Subscribe(success =>
            trackEvent("FB_Login_Callback", new Dictionary<string, string>() { { "FB_Login_Success", success.ToString() } })).AddTo(root);
		// Day and hour counts both come from the same time since the last save and are truncated
		// separately. A 30-hour gap logs "1" day and "30" hours.
		Data.SessionNumber.Skip(1).Subscribe(_ => trackEvent("Session_Started",new Dictionary<string, string>(){
			{"LastSavedBy",game.Player.LastSavedBy},
			{"DaysSinceLastSession",((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalDays).ToString()},
			{"HoursSinceLastSession",((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalHours).ToString()}
		})).AddTo(root);
		// Only true values are reported, so a false newUser flag sends nothing.
		sessionService.newUser.Where(isNewUser => isNewUser).Subscribe(_ => trackEvent("New_User", new Dictionary<string, string>())).AddTo(root);
		// Skip(1) runs first, so the first later value is reported even if it equals the starting
		// one. After that, repeated equal values are dropped.
		Data.DaysRetained.Skip(1).DistinctUntilChanged().Subscribe(_ => trackEvent("Day_Retained", new Dictionary<string, string>{ 
			{"DaysSinceLastSession",((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalDays).ToString()},
			{"HoursSinceLastSession",((int)TimeSpan.FromTicks(sessionService.TicksSinceLastSave()).TotalHours).ToString()}
		})).AddTo(root);
		XPromoPlugin.XPromoActions.Subscribe(XPromoAction => trackEvent("X_Promo_Action", XPromoAction.asDictionary())).AddTo(root);
		suitcases.SuitcasesOpened.Subscribe(suitcaseOpened => trackEvent("Suitcase_Opened", suitcaseOpened.asDictionary())).AddTo(root);
		suitcases.SuitcasesFound.Subscribe(source => trackEvent("Suitcase_Found", new Dictionary<string, string>{{"Source",source.ToString()}})).AddTo(root);

		// The event reads the runner's current visual level rather than the emitted value. Only
		// runners present now are covered.
		game.EconomyRunners.ToList().ForEach(KVP =>
			KVP.Value.currentVisualLevel.Skip(1).Subscribe(a =>
			trackEvent("Visual_Upgrade",new Dictionary<string, string>{ {"PlotID",KVP.Key.ToString()},
					{"UpgradeLevel",KVP.Value.currentVisualLevel.Value.ToString()},
					{"Building",KVP.Value.myState.Building.Value.id}
				})
			).AddTo(root)
		);
		// The level comes from the emitted milestone. The building id is read from the plot's
		// state at the time the milestone is emitted.
		game.EconomyRunners.ToList().ForEach(KVP =>
			KVP.Value.LatestConstructionMilestone.Skip (1).Subscribe (milestone =>
				trackEvent ("Milestone_Upgrade", new Dictionary<string, string> { { "PlotID", KVP.Key.ToString () },
					{ "UpgradeLevel", milestone.level.ToString () },
					{ "Building", KVP.Value.myState.Building.Value.id }
				})
			).AddTo (root));
		giftingService.GiftOpened.Subscribe(giftOpened => trackEvent("Gift_Opened",giftOpened.asDictionary())).AddTo(root);
		giftingService.GiftSent.Subscribe(giftSent => trackEvent("Gift_Sent",giftSent.asDictionary())).AddTo(root);
		// Only building states in the list at this point are subscribed. The first Level value of
		// each is skipped.
		game.Player.BuildingStates.ForEach(building => building.Level.Skip(1).Subscribe( level=>
			trackEvent("Blueprint_Upgrade",new Dictionary<string, string>{ {"Building",building.Building.id.ToString()}, {"BlueprintLevel",building.Level.ToString()} })
		).AddTo(root));
	}
}
