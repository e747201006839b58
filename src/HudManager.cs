/*
 * Drives the heads-up display. It mirrors player currencies into text fields, turns UIState
 * streams into popups, notification banners and particle flights toward HUD icons, and opens or
 * closes menus on request. All subscriptions are made in Init after injection and are tied to this
 * object with AddTo, so they end when it is destroyed. Menu changes go through UIState's MenuOpen
 * and ParentMenuOpen properties, and OpenMenu closes any open menu first. Start marks the scene as
 * started only after a short delay and the end of the startup transition.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class HudManager : MonoBehaviour
{
	[Inject] GameService game;
	[Inject] GameInstantiator instantiator;
	[Inject] PlayerData player;
	[Inject] IAPService iaps;
	[Inject] UIState uiState;
	[Inject] AdService ads;
	[Inject] CarnivalRunner carnival;

	public GameObject Currencies;
	public GameObject CarnivalObjects;
	public GameObject PlantToggleGroup;
	public Text PlayerMoneyText;
	public Text PlayerGemsText;
	public Text PlayerLoveText;
	public Animator CoinParticleHitAnimator;
	public Animator CarnivalCoinParticleHitAnimator;
	public Animator HeartParticleHitAnimator;
	public Animator XpParticleHitAnimator;
	public GameObject NotificationBanner;
	public Transform NotificationBannerPoolTransform;
	public GameObject AdSkippedPopup;
	public GameObject AdFailedPopup;

	public Camera UICamera;

	[Header("Slerps")]

	public PoolManager CoinPool;
	public PoolManager HeartPool;
	public SlerpManager XpSlerps;
	
	[PostInject]
	void Init()
	{
		// Money and Love are floored to two places before BigString formats them, while Gems goes
		// straight to text.
		player.Money.Select(m => BigString.ToString(m.Floor(2))).SubscribeToText(PlayerMoneyText).AddTo(this);
		player.Gems.SubscribeToText(PlayerGemsText).AddTo(this);
		player.Love.Select(m => BigString.ToString(m.Floor(2))).SubscribeToText(PlayerLoveText).AddTo(this);
		// The two filters split one stream. True opens the blocking popup. False calls CloseMenus,
		// so it closes whatever menu is open at that moment.
		iaps.PurchaseInProgress.Where(inprogress => inprogress).Subscribe(_ => OpenBlockingPopUp()).AddTo(this);
		iaps.PurchaseInProgress.Where(inprogress => inprogress == false).Subscribe(_ => CloseBlockingPopUp()).AddTo(this);

		uiState.FailedAds.Subscribe (ShowFailedAdPopup).AddTo (this);
		uiState.Notifications.Subscribe (ShowNotificationBanner).AddTo (this);
		uiState.FlyingCoins.Subscribe (SlerpCoinToHUD).AddTo (this);
		// FlyType picks which SlerpManager entry point receives the start position.
		uiState.FlyingXp.Subscribe(xp => {
			if (xp.FlyType == FlyType.WorldToHud)
				XpSlerps.SlerpFromWorld(xp.From);
			else
				XpSlerps.SlerpFromHud(xp.From);
		}).AddTo (this);
		uiState.FlyingHearts.Subscribe (SlerpHeartToHUD).AddTo (this);
	}

	void Start()
	{
		// The single Return value makes this chain fire once, after both the 0.1 s delay and the
		// transition end have passed.
		Observable.Return(true)
			.Delay(TimeSpan.FromSeconds(0.1))
	        .SelectMany(_ => InitializationManager.EndTransition())		// end of startup transition animations
			.Subscribe(_ => game.SceneStarted.Value = true)
			.AddTo(this);
	}

	public void OpenMenu(string menu)
	{
		// Enum.Parse throws on a name that isn't a Menu member. Parsing comes before any menu is
		// closed, so a bad name changes nothing.
		var newMenu = (Menu) Enum.Parse(typeof(Menu), menu);
		if (uiState.MenuOpen.Value != Menu.None)
		{
			// The close reason carries the new menu's name. MenuOpen is then set to the new menu
			// either way.
			CloseMenus("Opened_" + menu);
		}

		uiState.MenuOpen.Value = newMenu;
	}
	
	public void OpenParentMenu(string menu)
	{
		var newMenu = (Menu) Enum.Parse(typeof(Menu), menu);
		// Names that parse but are not parent menus are ignored without error.
		if (newMenu.isParentMenu())
		{
			uiState.ParentMenuOpen.Value = newMenu;
		}
	}

	public void CloseMenus(string ReasonForClosingMenu) => uiState.CloseMenus(ReasonForClosingMenu);
	public void CloseParentMenu(string ReasonForClosingMenu) => uiState.CloseParentMenu(ReasonForClosingMenu);
	
	void OpenBlockingPopUp()
	{
		Debuggable.debug(this, "Open blocking popup.");
		// This replaces whatever menu was open. Closing it later goes through CloseMenus, not back
		// to the previous menu.
		uiState.MenuOpen.Value = Menu.BlockingPopUp;
	}

	void CloseBlockingPopUp()
	{
		Debuggable.debug(this, "Close blocking popup.");
		CloseMenus("ClosingBlockingPopup");
	}

	void ShowNotificationBanner(string st = "")
	{
		Debuggable.debug(this, "ShowNotificationBanner: " + st);
		// Each banner is a fresh instance, placed first in sibling order under the pool transform
		// and destroyed after 2 seconds.
		var popup = instantiator.Instantiate(NotificationBanner);
		popup.transform.SetParent(NotificationBannerPoolTransform, false);
		popup.transform.SetAsFirstSibling();
		popup.GetComponent<NotificationItem>().SetupNotification(st);
		Destroy(popup.gameObject, 2f);
	}

	void ShowFailedAdPopup(AdService.V2PShowResult result)
	{
		// Every result other than Failed, not only a skip, shows the skipped popup.
		var menu = result == AdService.V2PShowResult.Failed ? Menu.AdFailedPopup : Menu.AdSkippedPopup;
		uiState.MenuOpen.Value = menu;
	}

	void SlerpCoinToHUD (FlyingCoin c) {
		// The carnival flag picks the target animator, and with it the end position of the flight.
		var animator = !carnival.CarnivalEventOn.Value ? CoinParticleHitAnimator : CarnivalCoinParticleHitAnimator;
		var slerp = CoinPool.GetPooledComponent<SlerpParticle> ();

		var endPosition = animator.gameObject.transform.position;
		
		// Only world-origin coins pass UICamera. HUD-origin coins use the overload without it.
		if (c.FlyType == FlyType.WorldToHud)
			slerp.SlerpParticlesToUI (c.From, endPosition, c.JourneyTime, animator, c.AnimatorTrigger, UICamera);
		else
			slerp.SlerpParticlesToUI (c.From, endPosition, c.JourneyTime, animator, c.AnimatorTrigger);
	}

	void SlerpHeartToHUD(FlyingCoin c) {
		var slerp = HeartPool.GetPooledComponent<SlerpParticle> ();

		var endPosition = HeartParticleHitAnimator.gameObject.transform.position;
		
		// Hearts always pass UICamera, whatever their FlyType.
		slerp.SlerpParticlesToUI (c.From, endPosition, c.JourneyTime, HeartParticleHitAnimator, c.AnimatorTrigger, UICamera);
	}

	/// <summary>
	/// Example: 3725 s gives "1h 2m 5s ", 65 s gives "1m 5s ", and 3600 s gives "1h 0m 0s ". Hours
	/// come from TotalHours, so 90000 s gives "25h 0m 0s ". Fractions of a second are dropped, and
	/// a negative input gives "0s ". The result always ends with a space.
	/// </summary>
	public static string formatSeconds(float seconds)
	{
		var formattedTime = TimeSpan.FromSeconds(seconds);
		var hours = (int)formattedTime.TotalHours;

		var formattedHrs = hours <= 0 ? "" : $"{hours}h ";
		var formattedMin = hours > 0 || formattedTime.Minutes > 0 ? $"{formattedTime.Minutes}m " : "";
		var formattedSec = Math.Max(0, formattedTime.Seconds) + "s ";

		return formattedHrs + formattedMin + formattedSec;
	}
}
