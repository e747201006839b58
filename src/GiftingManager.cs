/*
 * Drives the mailbox popup: it builds the receive list from unopened developer gifts and fetched
 * Facebook gift requests, and the send list from Facebook friends whose gift cooldown has passed.
 * Start binds streams from the gifting, Facebook, connectivity and session services to buttons,
 * counters, placeholders and loading views, and AddTo(this) ties every binding to this component's
 * lifetime. The rows live in the gifting service's ReceiveItems and SendItems collections, which
 * this class fills, clears and disables while gifting blocks. When a gift reward is granted, it
 * flies particles to the HUD, posts a localized notice and, for gems, love and coins, rolls the
 * currency text afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;

public class GiftingManager : MonoBehaviour {

	[Inject] private GiftingService gifting;
	[Inject] private GameService game;
	[Inject] private FacebookService facebook;
	[Inject] protected readonly GameInstantiator instantiator;
	[Inject] private SessionStartPopups sessionStart;
	[Inject] private ConnectivityService connection;
	[Inject] private LocalizationService loc;
	[Inject] private TimeService timeService;
	[Inject] private UIState uiState;
	[Inject] private PlayerData player;

	public Button OpenAllButton;
	public Button SendToAllButton;

	public SlerpManager GemSlerp;
	public SlerpManager LoveSlerp;
	public SlerpManager SuitcasesSlerp;
	public SlerpManager CoinSlerp;
	/// <summary>
	/// Fixed number of particles flown for multiplyLove and multiplyCoins rewards, used in place of
	/// the reward amount that gems and suitcases use.
	/// </summary>
	int multiplyRewardParticleAmount = 10;

	[SerializeField] private CurrencyRunner VisualGemText;
	[SerializeField] private CurrencyRunner VisualCoinText;
	[SerializeField] private CurrencyRunner VisualLoveText;

	public GameObject ReceiveGiftListItem;
	public Transform ReceiveGiftTransform;
	public GameObject SendGiftListItem;
	public Transform SendGiftTransform;
	public GameObject NoNewMailItem;
	public GameObject NoMailToSend;
	public GameObject InviteListItem;

	public GameObject ConnectedToFacebook;
	public GameObject NotConnectedToFacebook;
	
	public GameObject LoadingIndicator;
	public GameObject NoConnection;
	
	public Text GiftButtonCounter;
	
	public GameObject GiftCounterGameObject;
	
	public Toggle InboxToggle;
	public Toggle SendboxToggle;

	public Button BackButtonSpecial;

	public GameObject DeveloperGift;

	public GameObject OpenAllGiftsGameObject;
	public GameObject SendAllGiftsGameObject;

	/// <summary>
	/// ObserveCountChanged(true) emits the current count on subscribe, and CombineLatest waits
	/// until every source has emitted once, so each binding sets its UI as soon as all its inputs
	/// are known.
	/// </summary>
	void Start () {
		//Show the empty inbox item when there are no gifts and everything is fetched
		gifting.ReceiveItems.ObserveCountChanged(true).CombineLatest(
			facebook.PlayerDataFetched,(count,dataFetched) => count == 0 && dataFetched).CombineLatest(
				facebook.GiftsFetched, (countZeroAndDataFetched, giftsFetched) => countZeroAndDataFetched && giftsFetched).CombineLatest(
					connection.InternetConnectionAvailable, (countZeroAndDatasFetched, avail) => countZeroAndDatasFetched && avail).Subscribe(countZeroAndDatasFetchedAnHasConnection =>{
						// True only when the inbox is empty, player data and gifts are both
						// fetched and there is internet, so the empty placeholder stays hidden
						// while loading or offline.
						NoNewMailItem.SetActive(countZeroAndDatasFetchedAnHasConnection);
						// Moved after its siblings so it stays at the end of the layout even when
						// rows were added before it.
						NoNewMailItem.transform.SetAsLastSibling();
					}).AddTo(this);

		//Update number next to gifts icon
		gifting.ReceiveItems.ObserveCountChanged(true).Subscribe(count =>{
			GiftButtonCounter.text = count.ToString();
			// The badge next to the gifts icon shows the inbox count and is hidden at zero.
			GiftCounterGameObject.SetActive(count != 0);
		}).AddTo(this);

		gifting.BlockingState.Subscribe(blocking => OpenAllButton.interactable  = !blocking).AddTo(this);

		gifting.ReceiveItems.ObserveCountChanged(true).Subscribe(count => OpenAllGiftsGameObject.SetActive(count != 0)).AddTo(this);

		gifting.SendItems.ObserveCountChanged(true).Subscribe(count => SendAllGiftsGameObject.SetActive(count != 0)).AddTo(this);

		gifting.SendItems.ObserveCountChanged(true).Subscribe(count =>{
			// The invite row and the empty-send placeholder swap: with 0 send items only the
			// placeholder shows, moved after its siblings.
			InviteListItem.SetActive(count != 0);
			NoMailToSend.SetActive(count == 0);
			NoMailToSend.transform.SetAsLastSibling();
		}).AddTo(this);

		gifting.BlockingState.Subscribe(blocking => SendToAllButton.interactable  = !blocking).AddTo(this);

		//Check if there is internet connection
		connection.InternetConnectionAvailable.Subscribe(avail => NoConnection.SetActive(!avail)).AddTo(this);

		//Data is fetched from facebook , show loading until is fetched
		facebook.PlayerDataFetched.CombineLatest(
			facebook.GiftsFetched, (dataFetched, giftsFetched) => dataFetched && giftsFetched).CombineLatest(
				connection.InternetConnectionAvailable, (fetched, avail) => fetched == false && avail).Subscribe(notFetchedAndHasInternet => LoadingIndicator.SetActive(notFetchedAndHasInternet)).AddTo(this);;


		facebook.IsLoggedToFacebook.Subscribe(logged =>{
			ConnectedToFacebook.SetActive(logged);
			NotConnectedToFacebook.SetActive(!logged);
		}).AddTo(this);

		// Disabling happens at once, but re-enabling waits one frame.
		gifting.BlockingState.Where(blocking => blocking == true).Subscribe(_ => toggleBlockingState(false)).AddTo(this);
		
		gifting.BlockingState.Where(blocking => blocking == false).DelayFrame(1).Subscribe(_ => toggleBlockingState(true)).AddTo(this);

		// Only true values pass, so each refresh rebuilds both lists from scratch, inbox first,
		// then send list.
		gifting.RefreshUI.Where(refresh => refresh == true).Subscribe(_ => {
			RefreshGifts();
			RefreshSendList();
		}).AddTo(this);

		// Unlike a refresh, this keeps the current send rows and adds only friends not yet listed.
		gifting.AddToSendUI.Where(refresh => refresh == true).Subscribe(_ => AddNewFBPlayersAsSendItems()).AddTo(this);

		// Fires on every true, because SessionStartPopups raises it with SetValueAndForceNotify.
		sessionStart.ShowDailySendGift.Where(show => show == true).Subscribe(_ => ShowDailySendTab()).AddTo(this);

		facebook.IsLoggedToFacebook.Where(isLogged => isLogged == false).Subscribe(_ => {
			//User logged out, clear the lists
			ClearCurrentGiftList();
			ClearCurrentSendList();
		}).AddTo(this);

		gifting.GiftRewardGiven.Subscribe(gGiven=> {
			rewardUIMagic(gGiven);
		}).AddTo(this);
	}

	public void OpenAllGifts()
	{
		// The coroutine runs on this component, so Unity stops it if this game object is
		// deactivated or destroyed.
		StartCoroutine(gifting.OpenGiftsOneByOne());
	}

	public void SendGiftAllFriends(){
		gifting.SendGiftAllFriends();
	}

	public void SendAppRequestFromGiftingMenu(){
		gifting.AppRequestFromGiftingFB();
	}
	/// <summary>
	/// Rebuilds the inbox: unopened developer gifts first, then one row per Facebook sender; the
	/// count streams bound in Start react to the clear and to each add.
	/// </summary>
	void RefreshGifts () {

		Debuggable.debug(this, "RefreshGifts");
		
		ClearCurrentGiftList();

		// Except drops ids already opened and also repeats, e.g. dev gifts {a, b, b} with {a}
		// opened leave {b}.
		var devGifts = gifting.GetDevGifts().Except(game.Player.DevGiftsOpened).ToList();
		if (devGifts != null)
		{
			for (var index = 0; index < devGifts.Count; index++)
			{
				CreateDevGiftMenuItem(devGifts[index]);
			}
		}


		//Fill receive list
		var gifts = facebook.GetGifts();
		if (gifts != null)
		{
			foreach (Dictionary<string, object> gift in gifts)
			{
				// Sender id and name stay empty when a gift has no from entry; a from entry must
				// hold string name and id, or the lookup or cast throws.
				string friendID = string.Empty;
				string friendName = string.Empty;
				string giftID;
				
				object sender;
				if (gift.TryGetValue("from", out sender))
				{
					friendName = (string)((Dictionary<string, object>)sender)["name"];
					friendID = (string)((Dictionary<string, object>)sender)["id"];
				}
				
				//Gift id cannot be empty afaik
				giftID        = (string)gift["id"];
				
				CreateGiftMenuItem(friendID, friendName, giftID);
			}
		}
	}
	/// <summary>
	/// Calls DestroyAndNotify on each listed row's game object, skipping null entries, then empties
	/// the collection, whose count change updates the badge and placeholders.
	/// </summary>
	private void ClearCurrentGiftList()
	{
		for (int i = 0; i < gifting.ReceiveItems.Count; i++)
		{
			if (gifting.ReceiveItems[i] != null)
				gifting.ReceiveItems[i].gameObject.DestroyAndNotify();
		}

		gifting.ReceiveItems.Clear();
	}
	
	/// <summary>
	/// Requests are grouped per sender: if a row with this FromID exists, the gift id is appended
	/// to its GiftIDs and no row is made, e.g. three requests from one friend give one row with
	/// three ids.
	/// </summary>
	private void CreateGiftMenuItem (string id, string name, string giftID)
	{
		//Try to find it first
		foreach (var item in gifting.ReceiveItems)
		{
			if (item.Gift.FromID == id)
			{
				Debuggable.debug(this, "found a gift from same player, adding to the list");
				//Found a friend with the same ID, add to gift list
				item.Gift.GiftIDs.Add(giftID);
				return;
			}
		}

		//Goes through normally if its non devgift
		var obj = instantiator.Instantiate(ReceiveGiftListItem);
		obj.transform.SetParent(ReceiveGiftTransform, false);
		var gItem = obj.GetComponent<GiftMenuItem>();

		//Decided the gift while creating it
		Gift gift = new Gift(gifting.RandomizeGift(0), id, name, giftID, GiftSenderType.FBFriend);

		gItem.Setup(gift, getSlerpManager(gift.data.reward.Type));
		gifting.ReceiveItems.Add(gItem);
	}

	//Doesnt have names or id
	private void CreateDevGiftMenuItem (string giftID)
	{
		var obj = instantiator.Instantiate(DeveloperGift);
		obj.transform.SetParent(ReceiveGiftTransform, false);
		var gItem = obj.GetComponent<GiftMenuItem>();
		
		//Decided the gift while creating it
		Gift gift = new Gift(gifting.RandomizeGift(0), "dev", "Dev", giftID, GiftSenderType.Dev);
		
		gItem.Setup(gift, getSlerpManager(gift.data.reward.Type));
		gifting.ReceiveItems.Add(gItem);

	}

	/// <summary>
	/// Picks the HUD slerp target for a reward type; experience, days, global multiplier and any
	/// other type, such as addToHours, get null.
	/// </summary>
	SlerpManager getSlerpManager (RewardType rt)
	{
		switch (rt)
		{
			case RewardType.addToGems:
				return GemSlerp;
			case RewardType.multiplyLove:
				return LoveSlerp;
			case RewardType.multiplyCoins:
				return CoinSlerp;
			case RewardType.addToSuitcases:
				return SuitcasesSlerp;
			case RewardType.addToExp:
			case RewardType.addToDays:
			case RewardType.multiplyGlobal:
			default:
				return null;
		}
	}

	/// <summary>
	/// Rebuilds the send list with one candidate per known Facebook friend;
	/// CreateFriendSendListItem drops those still on cooldown.
	/// </summary>
	void RefreshSendList()
	{
		//Fill send list
		Debuggable.debug(this, "RefreshSendList");

		ClearCurrentSendList();

		foreach (KeyValuePair<string, FBPlayer> kvp in game.Player.FBPlayers)
		{
			CreateFriendSendListItem(kvp.Value);
		}
	}
	
	private void AddNewFBPlayersAsSendItems()
	{
		//Lets pray this is fast enough
		//Lets get all then currently in the send list
		var toExclude = gifting.SendItems.Select(itm => itm.GiftItm.ToID).ToList();
		
		
		//And get all the ids ,that are in fb players and not in send items (= newly added friends)
		var newAdds = game.Player.FBPlayers.Keys.ToList().Except(toExclude).ToList();

		for (int i = 0; i < newAdds.Count; i++)
		{
			FBPlayer player;
			if (game.Player.FBPlayers.TryGetValue(newAdds[i], out player))
			{
				//Theoretically shouldnt fail at all as its from the same list its in
				CreateFriendSendListItem(player);
			}
		}
	}
	
	private void CreateFriendSendListItem(FBPlayer ff)
	{
		// TimeSpan reads the tick difference in 100 ns units, giving the time since the last gift
		// to this friend; outside debug builds a friend is left out until the cooldown in seconds
		// has passed, e.g. a gift 10 minutes ago with a 3600 second cooldown hides the friend.
		TimeSpan span = new TimeSpan(timeService.NowTicks() - ff.GiftTimeStamp);

		Debuggable.debug(this, "Friend " + ff.Name + ": Time since last gift sent " + span.ToString());
		if (span.TotalSeconds < game.settings.GiftSendCooldown && game.settings.DebugBuild == false)
			return;


		CreateSendMenuItem(ff.Id, ff.Name);
	}

	private void ClearCurrentSendList()
	{
		for (int i = 0; i < gifting.SendItems.Count; i++)
		{
			if (gifting.SendItems[i] != null)
				gifting.SendItems[i].gameObject.DestroyAndNotify();
		}

		gifting.SendItems.Clear();
	}
	
	/// <summary>
	/// Skips friends already on the send list, so two calls for one id make one row.
	/// </summary>
	private void CreateSendMenuItem(string id, string name)
	{
		//Try to find it first
		foreach (var item in gifting.SendItems)
		{
			if (item.GiftItm.ToID == id)
			{
				//Already exists on the list, dont add
				return;
			}
		}

		var obj = instantiator.Instantiate(SendGiftListItem);
		obj.transform.SetParent(SendGiftTransform, false);
		var gItem = obj.GetComponent<SendGiftMenuItem>();
		
		Gift gift = new Gift(id, name);
		
		gItem.Setup(gift);
		gifting.SendItems.Add(gItem);
	}

	/// <summary>
	/// Sets interactable on every listed row, both tab toggles and the back button; each row's game
	/// object needs a Button component, or the assignment throws.
	/// </summary>
	void toggleBlockingState (bool interactable)
	{
		//Toggle all interactable

		//Receive menu items
		foreach (GiftMenuItem item in gifting.ReceiveItems)
		{
			item.gameObject.GetComponent<Button>().interactable = interactable;
		}

		//Send menu items
		foreach (SendGiftMenuItem item in gifting.SendItems)
		{
			item.gameObject.GetComponent<Button>().interactable = interactable;
		}

		InboxToggle.interactable = interactable;
		SendboxToggle.interactable = interactable;
		BackButtonSpecial.interactable = interactable;

	}

	private void ShowDailySendTab()
	{
		// Stamps when the daily send popup was shown, then opens the mailbox and switches it to
		// the send tab.
		game.Player.GiftsPopUpTimeStamp = timeService.NowTicks();
		//Goes into that tab ,if correct options are selected
		uiState.MenuOpen.Value = Menu.MailboxPopup;
		InboxToggle.isOn = false;
		SendboxToggle.isOn = true;
	}

	/// <summary>
	/// Gems and suitcases fly one particle per unit of Amount(), love and coins fly a fixed ten;
	/// love and coins report the gain After minus Before with two decimals, e.g. coins from 1000 to
	/// 3000 report 2000, while hours and days only notify and other types do nothing.
	/// </summary>
	void rewardUIMagic(GiftRewardGiven gg)
	{
		CurrencyRunner cr = null;
		switch (gg.Reward.Type)
		{
			case RewardType.addToGems:
				RewardParticles(gg.SlerpManager, gg.SlerpTransform.position, gg.Reward.Amount());
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.addToGems", gg.Reward.Amount.ToString()));
				cr = VisualGemText;
				break;
				
			case RewardType.multiplyLove:
				RewardParticles(gg.SlerpManager, gg.SlerpTransform.position, multiplyRewardParticleAmount);
				Big.BigDouble bdLove = gg.After - gg.Before;
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.multiplyLove", Big.BigString.ToString(bdLove, 2)));
				cr = VisualLoveText;
				break;
				
			case RewardType.multiplyCoins:
				RewardParticles(gg.SlerpManager, gg.SlerpTransform.position, multiplyRewardParticleAmount);
				Big.BigDouble bdCoin = gg.After - gg.Before;
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.multiplyCoins", Big.BigString.ToString(bdCoin, 2)));
				cr = VisualCoinText;
				break;
				
			case RewardType.addToHours:
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.addToHours", gg.Reward.Amount().ToString()));
				break;
				
			case RewardType.addToDays:
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.addToDays", gg.Reward.Amount().ToString()));
				break;
			case RewardType.addToSuitcases:
				// Suitcase gain is After minus Before, shown with one decimal, while the particle
				// count still uses Amount().
				var amount = gg.After-gg.Before;
				RewardParticles(gg.SlerpManager, gg.SlerpTransform.position, gg.Reward.Amount());
				uiState.Notifications.OnNext(loc.Text("CODE.mailbox.Gift.addToSuitcases", Big.BigString.ToString(amount, 1)));
				break;
		}
		// Only gems, love and coins set cr; their text rolls after the reward's slerp manager time
		// in seconds has passed.
		if (cr != null)
			Observable.Return(true).Delay(TimeSpan.FromSeconds(gg.SlerpManager.time)).Subscribe(a => cr.SetRollResourceText(gg)).AddTo(this);
	}
	
	/// <summary>
	/// Starts one HUD slerp from pos per frame for amount frames, e.g. amount 10 spreads ten
	/// particles over ten frames; 0 starts none.
	/// </summary>
	void RewardParticles(SlerpManager sm, Vector3 pos, int amount)
	{
		Observable.IntervalFrame(1).Take(amount).Subscribe(a=> sm.SlerpFromHud(pos)).AddTo(this);
	}
}
