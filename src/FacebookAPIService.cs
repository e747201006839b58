using System;
using System.Collections.Generic;
using Facebook.Unity;
using UniRx;
using Zenject;

/// <summary>
/// The game's wrapper around the Facebook SDK: login state, the player's own data and friends,
/// and app requests (invites and gifts), all through FB.API and FB.AppRequest.
/// </summary>
public class FacebookAPIService
{
	public enum LogInCommands { facebook_inactive, login_popup_open, already_logged_in }

	public delegate void MyDataDelegate( FBPlayer me, List<object> friends );

	public delegate void FriendDataDelegate( FBPlayer friend );

	// Gift requests carry this data; it is how received gifts are told from other requests.
	public const string GiftData = "surprisegift";

	private static readonly List<string> ReadPermissions = new List<string> { "public_profile", "user_friends" };

	// Pictures are fetched at the 120 x 120 size that the social cars load back from file.
	private const string PictureQuery = "/picture?type=square&width=120&height=120";

	public ReactiveProperty<bool> IsLoggedToFB = new ReactiveProperty<bool>();

	[PostInject]
	private void Init()
	{
		// CloudInit initializes the SDK in the Init scene; the login it restored is taken over here.
		if ( FB.IsInitialized )
			OnInitComplete();
		else
			FB.Init( OnInitComplete );
	}

	private void OnInitComplete()
	{
		IsLoggedToFB.Value = FB.IsLoggedIn;
	}

	#region Login/Logout
	public LogInCommands Login()
	{
		if ( !FB.IsInitialized )
			return LogInCommands.facebook_inactive;
		if ( FB.IsLoggedIn ) {
			IsLoggedToFB.Value = true;
			return LogInCommands.already_logged_in;
		}
		FB.LogInWithReadPermissions( ReadPermissions, LoginCallback );
		return LogInCommands.login_popup_open;
	}

	private void LoginCallback( ILoginResult result )
	{
		if ( !string.IsNullOrEmpty( result.Error ) || result.Cancelled )
			Debuggable.debug( this, "Facebook login failed: " + result.Error );
		IsLoggedToFB.Value = FB.IsLoggedIn;
	}

	/// <summary>
	/// Returns false when there was no login to end.
	/// </summary>
	public bool LogOut()
	{
		if ( !FB.IsLoggedIn )
			return false;
		FB.LogOut();
		IsLoggedToFB.Value = false;
		return true;
	}
	#endregion

	#region Player data
	/// <summary>
	/// Calls back with the player (picture loaded) and the friends who play the game, each a
	/// dictionary with "id" and "name". Nothing is called back on an error.
	/// </summary>
	public void RequestMyFBData( MyDataDelegate callback )
	{
		FB.API( "/me?fields=id,name,friends", HttpMethod.GET, result => {
			if ( !string.IsNullOrEmpty( result.Error ) ) {
				Debuggable.debug( this, "Could not get the player's Facebook data: " + result.Error );
				return;
			}
			var data = result.ResultDictionary;
			object friendsEdge;
			List<object> friends = null;
			if ( data.TryGetValue( "friends", out friendsEdge ) )
				Utilities.TryGetValue( friendsEdge as IDictionary<string, object>, "data", out friends );
			var me = new FBPlayer( (string)data["id"], (string)data["name"], true, false );
			LoadPicture( me, () => callback( me, friends ?? new List<object>() ) );
		} );
	}

	/// <summary>
	/// Calls back with the friend, picture loaded. Nothing is called back on an error.
	/// </summary>
	public void LoadFriendAPI( string id, FriendDataDelegate callback )
	{
		FB.API( "/" + id + "?fields=id,name,installed", HttpMethod.GET, result => {
			if ( !string.IsNullOrEmpty( result.Error ) ) {
				Debuggable.debug( this, "Could not get Facebook friend " + id + ": " + result.Error );
				return;
			}
			var data = result.ResultDictionary;
			object installed;
			var friend = new FBPlayer( (string)data["id"], (string)data["name"], data.TryGetValue( "installed", out installed ) && (bool)installed, false );
			LoadPicture( friend, () => callback( friend ) );
		} );
	}

	private void LoadPicture( FBPlayer player, Action done )
	{
		FB.API( "/" + player.Id + PictureQuery, HttpMethod.GET, result => {
			player.ProfilePicture = result.Texture;
			done();
		} );
	}
	#endregion

	#region Requests
	/// <summary>
	/// The requests sent to the player, in "data": each with "id", "from" (id and name) and its
	/// own "data".
	/// </summary>
	public void GetAllRequests( FacebookDelegate<IGraphResult> callback )
	{
		FB.API( "/me/apprequests?fields=id,from,data", HttpMethod.GET, callback );
	}

	/// <summary>
	/// Opens the friend selector for inviting friends who don't play yet. False when it cannot
	/// open because the player is not logged in.
	/// </summary>
	public bool CallAppRequestAsFriendSelector( string message, string title, FacebookDelegate<IAppRequestResult> callback )
	{
		if ( !FB.IsLoggedIn )
			return false;
		FB.AppRequest( message, null, new List<object> { "app_non_users" }, "invite", title, callback );
		return true;
	}

	/// <param name="to">Comma-separated friend ids.</param>
	public void GiftWithDirectRequest( string to, string objectId, string message, string title, FacebookDelegate<IAppRequestResult> callback )
	{
		FB.AppRequest( message, OGActionType.SEND, objectId, to.Split( ',' ), GiftData, title, callback );
	}

	/// <summary>
	/// Deletes the request, so the gift can't be opened twice. The answer holds "success".
	/// </summary>
	public void ConsumeGift( string requestId, FacebookDelegate<IGraphResult> callback )
	{
		FB.API( "/" + requestId, HttpMethod.DELETE, callback );
	}
	#endregion
}
