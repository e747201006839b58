using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;

public class SessionStartPopups: IInitializable {
	[Inject] GameService game;
	[Inject] private FacebookService facebook;
	[Inject] private FrequencyCaps AdCaps;
	[Inject] private GiftingService gifting;
	[Inject] private ConnectivityService connection;
	[Inject] private UIState uiState;
	[Inject("Root")]
	private GameObject root;
	[Inject] private BaseData Data;
	public ReactiveProperty<bool> ShowDailySendGift = new ReactiveProperty<bool>();
	public ReactiveProperty<bool> DailyAdAvailable = new ReactiveProperty<bool>(); 

	/// <summary>
	/// Runs at injection, so DailyAdAvailable is set before Initialize can trigger a popup.
	/// </summary>
	[PostInject]
	void Init()
	{
		//Put here anything thats needed to be populated before
		//You Know it will be done first
		DailyAdAvailable = AdCaps.placementEnabledByCapping(AdPlacement.dailydouble).ToReactiveProperty();
	}


	public void Initialize()
	{
		//On second session start show good sessions start pop up 
		Debuggable.debug(this, "Initializing Session Start Popups");
		// The property emits its current value on subscribe; Skip(1) ignores that, so only later
		// session changes open a popup.
		Data.SessionNumber.Skip(1).Subscribe(_ => showNewSessionPopup()).AddTo(root);
	}

	public void showNewSessionPopup()
	{
		Debuggable.debug(this, "Choosing a New Session Popup");
		if (connection.InternetConnectionAvailable.Value)
		{
			// The daily send popup wins and stops here. It needs a connection, login, daily
			// gifting and no daily ad.
			if (gifting.DailyGiftingAvailable.Value && !DailyAdAvailable.Value && facebook.IsLoggedToFacebook.Value)
			{
				ShowDailySendGift.SetValueAndForceNotify(true);
				return;
			}
		}
		
		
		
		//Show sessionstart thingy if we are loaded with big money
		//Count all income as one
		Big.BigDouble alltogether = new Big.BigDouble(0d);
		foreach (var lotEconomyRunner in game.EconomyRunners.Values)
		{
			alltogether += lotEconomyRunner.myState.AccumulatedProfit.Value;
		}
		
		// Otherwise the welcome-back popup opens only when summed accumulated profit across all
		// runners exceeds 1000.
		if (alltogether > 1000)
		{
			uiState.MenuOpen.Value = Menu.WelcomeBackPopup;
		}
	}
}
