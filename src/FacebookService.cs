using UnityEngine;
using System.Collections.Generic;
using UniRx;
using Zenject;
using Facebook.Unity;
using System;
using System.Linq;

public class FacebookService : IInitializable
{

	#region Injection
	[Inject] FacebookAPIService fbAPI;

	[Inject("Root")] GameObject root;

	[Inject] GameService game;
	
	[Inject] ConnectivityService connectivityService;

	[Inject] SaveLoad saveLoad;

	[Inject] LocalizationService localization;

	[Inject] UIState uiState;
	#endregion

	#region Delegates
	public FacebookAPIService.MyDataDelegate MyFBDataDelegate;

	public FacebookAPIService.FriendDataDelegate FBFriendDelegate;

	public FacebookDelegate <IAppRequestResult> AppRequestDelegate;

	public FacebookDelegate <IGraphResult> GetAllRequestsDelegate;
	#endregion

	#region Observables

	public ReactiveProperty<bool> IsLoggedToFacebook = new ReactiveProperty<bool>();

	// Can be set to false to trigger the app to request new player info (and gifts) from Facebook
	public ReactiveProperty<bool> PlayerDataFetched = new ReactiveProperty<bool>(  );

	// Can be set to false to trigger the app to request new gifts (possibly after sending new gifts) from Facebook
	public ReactiveProperty<bool> GiftsFetched = new ReactiveProperty<bool>(  );


	public ReactiveProperty<bool> GiftsSent = new ReactiveProperty<bool>();
	public ReactiveProperty<string> GiftsSentIDs = new ReactiveProperty<string>();

	public ReactiveProperty<bool> GiftsConsumed = new ReactiveProperty<bool>();

	public ReactiveProperty<string> LoginLocation = new ReactiveProperty<string>("none"); 

	public ReactiveProperty<string> FBAppInviteAttempt = new ReactiveProperty<string>("none");

	public ReactiveProperty<string> FBAppInviteCallback = new ReactiveProperty<string>("none");

	public ReactiveProperty<string> FBAppInviteSuccess = new ReactiveProperty<string>("none");

	public ReactiveProperty<Sprite> ProfilePicture = new ReactiveProperty< Sprite >(  );

	public ReactiveCollection<string> FriendsInTheCity = new ReactiveCollection<string>();

	public FloatReactiveProperty CurrentProfitBonus = new FloatReactiveProperty(1f);

	public ReactiveProperty<bool> NewFBFriends = new ReactiveProperty<bool>();

	#endregion

	public static bool ResourcesUnsynced;

	#region Private Fields
	private List<object> m_friends = new List<object>();
	/// <summary>
	/// This list is replaced on every GetAllRequests call, so callers should fetch it again rather
	/// than keep a reference.
	/// </summary>
	public List<object> m_gifts = new List<object>();
	#endregion

	#region Initialization
	[PostInject]
	private void Init()
	{
		// Mirrors the API's login state so subscribers don't depend on FacebookAPIService
		// directly.
		fbAPI.IsLoggedToFB.Subscribe(logged => IsLoggedToFacebook.Value = logged).AddTo(root);

		// Rebuilds the in-city list from saved friend data marked as invited.
		foreach ( var kvp in game.Player.FBPlayers ) {
			if ( kvp.Value.Invited )
				FriendsInTheCity.Add( kvp.Value.Id );
		}
	}

	public void Initialize()
	{
		MyFBDataDelegate = new FacebookAPIService.MyDataDelegate(MyFBDataCallback);
		AppRequestDelegate = new FacebookDelegate<IAppRequestResult>(AppRequestCallback);
		GetAllRequestsDelegate = new FacebookDelegate<IGraphResult>(AllRequestsCallback);
		FBFriendDelegate = new FacebookAPIService.FriendDataDelegate(FBFriendAppRequestCallback);

		// Processed if facebook login attempt is successful
		IsLoggedToFacebook.Where( logged => logged ).Subscribe( _ => OnLoggedIn() ).AddTo( root );

		// While logged out the bonus term is 0, so the multiplier is 1. For example, with
		// FriendBonusX 0.1 and 3 friends invited, it is min(1.3, MaxFriendBonusX).
		IsLoggedToFacebook.CombineLatest( game.Player.FriendsInvited, (logged, invited) =>
		                                    (logged ? 1 : 0) * invited * game.settings.FriendBonusX )
		                                    .Select( bonus => Mathf.Min( 1 + bonus, game.settings.MaxFriendBonusX ) )
		                                    .Subscribe( bonusMultiplier => CurrentProfitBonus.Value = bonusMultiplier )
		                                    .AddTo( root );

		// Sync friend pictures
		game.SceneStarted.Subscribe( _ => {
			if ( ResourcesUnsynced )
				SyncFriendImages( game.Player );
		} ).AddTo( root );
	}
	#endregion
	
	#region Login/Logout
	/// <summary>
	/// Opens the popup that asks the user to login to Facebook
	/// </summary>
	/// <param name="LogLocation">The location in the app where login is attempted (or rather successfully logged)</param>
	public void Login( string LogLocation )
	{
		var logincallresult = fbAPI.Login();
		// When Facebook is inactive, the player only gets a failure notification.
		if ( logincallresult == FacebookAPIService.LogInCommands.facebook_inactive ) {
			uiState.Notifications.OnNext( localization.Text("CODE.Facebook.LoginFailed.Text" ) );
		}
		else if ( logincallresult == FacebookAPIService.LogInCommands.login_popup_open ) {
			// LoginLocation is recorded only when the popup actually opened.
			LoginLocation.Value = LogLocation;
		}
	}

	private void OnLoggedIn() {
		Debuggable.debug(this, "FBService.OnLoggedIn. " + AccessToken.CurrentAccessToken.UserId);
		
		// A different account signed in, so the stored friends, and the friends invited with them,
		// belong to someone else. They are cleared before the new id is stored.
		if ( game.Player.FBId.Value != AccessToken.CurrentAccessToken.UserId ) {
			if ( game.Player.FBPlayers.Count > 0 ) {
				Debuggable.debug( this, "Different FB ID. Deleting existing friend players." );
				game.Player.FBPlayers.Clear();
				FriendsInTheCity.Clear();
				game.Player.FriendsInvited.Value = 0;
			}
			game.Player.FBId.Value = AccessToken.CurrentAccessToken.UserId;
		}
		
		//Now we have logged in to Facebook, so we can request Facebook player data and sent gifts
		//We need to wait though until the internet connection is up if that wasn't the case yet
		connectivityService.InternetConnectionAvailable.Where( available => available )
						   .Take( 1 )
						   .Subscribe( _ => fbAPI.RequestMyFBData(MyFBDataDelegate) ).AddTo( root );
	}


	// Logout from Facebook; no need for report. Facebook will report automatically that user logged out.
	public void Logout()
	{
		var success = fbAPI.LogOut();
		if ( success )
			uiState.Notifications.OnNext( localization.Text( "CODE.Facebook.LoggedOut.Text" ) );
		// Resetting these flags makes a later login fetch player data and gifts again.
		PlayerDataFetched.Value = false;
		GiftsFetched.Value = false;
	}
	#endregion

	#region Data retrieval and callbacks
	//Callback to fetching own data

	public void MyFBDataCallback(FBPlayer me, List<object> friends) {
		Debuggable.debug(this, "FBService - MyFBDataCallback : " + me.Id + " " + me.Name);

		// The profile picture sprite is built only in debug builds.
		if (game.settings.DebugBuild)
		{
			var pic = me.ProfilePicture;
			ProfilePicture.Value = Sprite.Create(pic,new Rect(0, 0, pic.width, pic.height), new Vector2(0.5f, 0.5f));
		}

		uiState.Notifications.OnNext( localization.Text("CODE.Facebook.LoggedIn.Text") );
		
		m_friends = friends;
		
		List<string> newFBIDs = new List<string>();
		for (int i = 0; i < m_friends.Count; ++i) 
		{
			// Each friend entry is cast to a dictionary; entries without an "id" are skipped.
			var _dic = (Dictionary<string,object>)(m_friends[i]);
			if (_dic.ContainsKey("id"))
			{
				var id = (string) _dic["id"];
				if (game.Player.FBPlayers.ContainsKey(id))
				{
					game.Player.FBPlayers[(string)_dic["id"]].Playing = true; //Mark friends gotten from API as playing even if they didn't
				}
				else 
					newFBIDs.Add(id); //We will need the data of those friends who are not stored locally yet
			}
		}
		
		// Only unknown friends are fetched. Known ones are just marked as playing.
		if (newFBIDs.Count > 0)
			FBPlayersFromIDs(newFBIDs);
		
		GetAllRequests();
	}

	private void FBPlayersFromIDs( List<string> fbIDs ) {
		var counter = fbIDs.Count;
		var idsObservable = fbIDs.ToObservable();
		var queries = new Subject<bool>();

		// Sends the lookups one at a time. Zip pairs each id with a token from queries, StartWith
		// releases the first, and each callback emits the next. An empty list sends nothing, and
		// NewFBFriends is never raised.
		idsObservable.Zip( queries.StartWith( true ), ( id, b ) => id )
					 .Subscribe( id => fbAPI.LoadFriendAPI(id, delegate(FBPlayer f) { 
						 FBFriendDataCallback(f);
						 // NewFBFriends fires once, after the last friend's data has come back.
						 counter--;
						 queries.OnNext(true);
						 if ( counter == 0 )
						 	NewFBFriends.SetValueAndForceNotify( true );
					 }) ).AddTo( root );
	}

	//Get the gifts sent to me and which I haven't yet accepted...
	public void GetAllRequests() {
		// Consumers should wait for GiftsFetched to become true before reading m_gifts.
		GiftsFetched.Value = false; // set to true when we have them
		if (m_gifts != null) m_gifts.Clear();
		m_gifts = new List<object>();
		fbAPI.GetAllRequests( GetAllRequestsDelegate );
	}

	//Callback to requested gifts
	public void AllRequestsCallback(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.RawResult))
		{
			Debuggable.debug(this, "GiftCallback  " + result.RawResult.ToString());
			var dict = result.ResultDictionary;
			List<object> allReqs;
			if (Facebook.Unity.Utilities.TryGetValue(dict, "data", out allReqs))
			{
				// Only requests whose own "data" field equals "surprisegift" are kept as gifts.
				foreach (Dictionary<string, object> dicval in allReqs)
				{
					object dataVal;
					if (dicval.TryGetValue("data",out dataVal))
						if((string)dataVal == "surprisegift") m_gifts.Add(dicval);
				}
			}
		}
		// Both flags are set even when the response was empty or had no "data", so waiting code is
		// always released.
		GiftsFetched.Value = true;
		PlayerDataFetched.Value = true; // set to true after we have player data and gifts data
	}

	public void SendAppRequestFriendSelector(string msg, string title)
	{
		//First save our friends and player data; We need to be able to continue to app to check the callback in case the Facebook app quits this app by switching active app
		saveLoad.Save( game.Player, "fb_add_friend" );
		
		FBAppInviteAttempt.Value = "FB_Request";
		if ( !fbAPI.CallAppRequestAsFriendSelector( msg, title, AppRequestDelegate ) )
			 uiState.Notifications.OnNext( localization.Text("CODE.Facebook.AddFriendToCityFailed.Text") );
	}

	//Appinvite callback
	public void AppRequestCallback(IAppRequestResult result)
	{
		Debuggable.debug(this, "FBService - AppRequestCallback");
		// A cancelled or empty selector result returns before any invite state changes.
		if ( result == null || result.To == null )
			return;

		if (!string.IsNullOrEmpty(result.RawResult))
		{
			FBAppInviteSuccess.Value = "Success Response:" + result.RawResult;
		}

		//Add friends
		List<string> theIDs = new List<string>(result.To);
		uiState.Notifications.OnNext(localization.Text("CODE.Facebook.AddedFriendsNotification.Text", theIDs.Count));
		int before = game.Player.FBPlayers.Count;
		foreach (string id in theIDs)
		{
			// Unknown ids are loaded asynchronously. They are marked invited and counted in
			// FBFriendAppRequestCallback, not here.
			if (!game.Player.FBPlayers.ContainsKey(id))
				fbAPI.LoadFriendAPI( id, FBFriendDelegate );
			else
			{
				// A friend invited before is not counted again.
				if ( !game.Player.FBPlayers[id].Invited )
					game.Player.FriendsInvited.Value++;
				game.Player.FBPlayers[id].Invited = true;
				if ( !FriendsInTheCity.Contains( id ) )
					FriendsInTheCity.Add( id );
			}
		}
		// This only sees friends added synchronously. Ones loaded through LoadFriendAPI arrive
		// later and are not counted here.
		if ( game.Player.FBPlayers.Count > before )
			NewFBFriends.SetValueAndForceNotify( true );
	}

	//Friend info callback after AppRequest
	public void FBFriendAppRequestCallback(FBPlayer f)
	{
		f.Invited = true;
		FBFriendDataCallback(f);
		if ( !FriendsInTheCity.Contains( f.Id ) )
			FriendsInTheCity.Add( f.Id );
		game.Player.FriendsInvited.Value++;
	}

	public void FBFriendDataCallback(FBPlayer f) 
	{
		Debuggable.debug(this, "FBService - FBFriendCallback: " + f.Id + " - " + f.Name);

		// The picture is written to disk and its texture destroyed before the friend is stored.
		// From then on, the image is only available from the file.
		SaveProfilePictureToFile( f.ProfilePicture, f.Id );

		if (!game.Player.FBPlayers.ContainsKey(f.Id))
			game.Player.FBPlayers.Add(f.Id, f);
	}
	#endregion

	#region Sending and consuming gifts
	public void GiftWithDirectRequest(string to, 
	                                  string message = "Surprise Gift", 
	                                  string title = "Surprise Gift!" )
	{
		var giftObjectID = "612132378950318";

		// Splits the comma-separated ids into batches of at most 49, using index / 49 as the group
		// key. For example, 100 ids give batches of 49, 49 and 2, so there are three requests.
		var batches = to.Split( ",".ToCharArray() ).Select( (value, index) => new { Value = value, Index = index } )
		                .GroupBy( x => x.Index / 49 )
		                .Select( i => string.Join( ",", i.Select( p => p.Value ).ToArray() ) );
		var counter = batches.ToList().Count;
		var success = false;
		var successIDs = string.Empty;
		var batchObservable = batches.ToObservable();
		var queries = new Subject<bool>();

		// Same one-at-a-time pattern as FBPlayersFromIDs: the next batch is sent only after the
		// previous callback has run.
		batchObservable.Zip( queries.StartWith( true ), (ids, b) => ids )
			.Subscribe( ids => {
				fbAPI.GiftWithDirectRequest(ids, giftObjectID, message, title, res => {
					var result = GiftRequestCallback(res);
					// Once any batch succeeds, success stays true. successIDs collects the ids of
					// the successful batches, each followed by a trailing comma.
					success = success ? true : result;
					if (result) 
						successIDs += ids + ",";
					counter--;
					queries.OnNext(true);
					// The results are published only after every batch has answered, so a callback
					// that never runs leaves GiftsSent unset.
					if (counter == 0) {
						GiftsSentIDs.SetValueAndForceNotify(successIDs);
						GiftsSent.SetValueAndForceNotify(success);
					}
				} );
			} ).AddTo( root );
	}
	
	
	public bool GiftRequestCallback(IAppRequestResult result)
	{
		// The null check must come first; the || chain short-circuits before Error or Cancelled
		// are read.
		if (result == null || result != null && !string.IsNullOrEmpty(result.Error) || result != null && result.Cancelled) return false;
		if (!string.IsNullOrEmpty(result.RawResult)) 
		{
			Debuggable.debug(this, "GiftWithDirectRequest CALLBACK " + result.RawResult.ToString());
			return true;
		}
		return false;
	}
	
	//With request objects...
	public void ConsumeGifts(List<string> requestObjectIDs)
	{
		
		var counter = requestObjectIDs.Count;
		var requestObservable = requestObjectIDs.ToObservable();
		var queries = new Subject<bool>();
		var success = true;
		
		requestObservable.Zip( queries.StartWith( true ), ( id, b ) => id )
			.Subscribe( id => {
				fbAPI.ConsumeGift(id, res => {
					counter--;
					// Unlike gift sending, a single failed consumption makes the whole result
					// false.
					success = success && ConsumeGiftsCallback(res);
					queries.OnNext(true);
					if (counter == 0) GiftsConsumed.SetValueAndForceNotify( success );
				} );
			} ).AddTo( root );
	}
	
	public bool ConsumeGiftsCallback(IGraphResult result)
	{
		if (result == null || result != null && !string.IsNullOrEmpty(result.Error)) return false;
		// The cast assumes the response carries a boolean "success" entry whenever RawResult is
		// not empty.
		if (!string.IsNullOrEmpty(result.RawResult) && (bool)result.ResultDictionary["success"])
		{
			Debuggable.debug(this, "A gift consumed from a player " + result.RawResult.ToString());
			return true;
		}
		return false;
	}
	#endregion


	#region Data retrieval
	private void SaveProfilePictureToFile( Texture2D tex, string FBID )
    {
        try
        {
			// save profile photo to file
			saveLoad.SaveTexture2DAsPNG( tex, FBID + ".png" );

			// remove profile photo from RAM
			UnityEngine.Object.Destroy( tex );
       	}
		catch ( Exception ex )
		{
			// A failure here is only logged, so the friend is still added without a picture file.
			Debuggable.debug(this, "Caught exception " + ex.Message + " while trying to save and release profile picture texture for " + FBID);
		}
    }
	
	public List<object> GetFriendsPlayingGame() {
		return m_friends;
	}
	
	public List<object> GetGifts() {
		return m_gifts;
	}
	#endregion

	public void SyncFriendImages( PlayerData player ) {
		// The flag is cleared before syncing, so a scene start during the fetch does not start a
		// second sync.
		ResourcesUnsynced = false;
		// Only friends whose picture file is missing are fetched again.
		var filesUnsynced = player.FBPlayers.Keys.Where( id => !saveLoad.FileExists( id + ".png" ) ).ToList();
		FBPlayersFromIDs( filesUnsynced );
	}
}
