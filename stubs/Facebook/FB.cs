// Stand-in for the Facebook SDK (Facebook.Unity): sign-in as one local user; Graph calls and app requests answered from a small store file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>( T result ) where T : IResult;

	public enum HttpMethod { GET, DELETE }

	public enum OGActionType { SEND }

	public class AccessToken
	{
		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		// Null while logged out, as the SDK has no token then.
		public static AccessToken CurrentAccessToken
		{
			get { return FB.IsLoggedIn ? new AccessToken { TokenString = "standin-token-" + FB.MyId, UserId = FB.MyId } : null; }
		}
	}

	public static class FB
	{
		/// <summary>Test knob: the next login fails with an error (then resets); every login fails while offline.</summary>
		public static bool FailNextLogin;
		/// <summary>Every event given to LogAppEvent, as "name value k=v,...".</summary>
		public static readonly List<string> LoggedEvents = new List<string>();

		class User { public string id, name; public bool installed; }
		class Request { public string id, from, to, data, message; }
		class Store
		{
			public bool LoggedIn;
			public int NextRequest = 1000;
			public User Me;
			public List<User> Friends = new List<User>();
			public List<Request> Requests = new List<Request>();
		}

		const string BlankPicture = "iVBORw0KGgoAAAANSUhEUgAAAHgAAAB4CAAAAAAcD2kOAAAATUlEQVR42u3NAQkAAAwDoPVPtWiLcThawPRIxGKxWCwWi8VisVgsFovFYrFYLBaLxWKxWCwWi8VisVgsFovFYrFYLBaLxWKxWCwWf4sHlvkyd45w5ckAAAAASUVORK5CYII=";
		static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };
		static string loadedPath;
		static Store store;
		static bool initialized;
		static readonly List<Action> pending = new List<Action>();
		static bool hooked;

		// The store of the current save folder: read on first use, seeded when there is no file yet.
		static Store CurrentStore
		{
			get
			{
				var path = Path.Combine( Application.persistentDataPath ?? "", "facebook-standin.json" );
				if ( path != loadedPath ) {
					loadedPath = path;
					initialized = false;
					pending.Clear();
					store = File.Exists( path ) ? JsonSerializer.Deserialize<Store>( File.ReadAllText( path ), Options ) : Seed();
				}
				return store;
			}
		}

		static Store Seed()
		{
			var s = new Store { Me = new User { id = "100000000000001", name = "Local Player", installed = true } };
			string[] names = { "Alice Sample", "Bruno Sample", "Chen Sample", "Dana Sample", "Emil Sample" };
			for ( int i = 0; i < names.Length; i++ )
				s.Friends.Add( new User { id = "10000000000001" + ( i + 1 ), name = names[i], installed = i < 3 } );
			// Two friends have sent gifts (Alice twice); Chen's request is no gift.
			foreach ( var r in new[] { "0:surprisegift", "1:surprisegift", "0:surprisegift", "2:hello" } ) {
				var parts = r.Split( ':' );
				s.Requests.Add( new Request { id = s.NextRequest++ + "_" + s.Me.id, from = s.Friends[int.Parse( parts[0] )].id, to = s.Me.id, data = parts[1], message = parts[1] == "surprisegift" ? "A gift for you!" : "Come and play!" } );
			}
			return s;
		}

		static void Save()
		{
			Directory.CreateDirectory( Path.GetDirectoryName( Path.GetFullPath( loadedPath ) ) );
			File.WriteAllText( loadedPath, JsonSerializer.Serialize( store, Options ) );
		}

		internal static string MyId { get { return CurrentStore.Me.id; } }

		public static bool IsInitialized { get { return CurrentStore != null && initialized; } }

		public static bool IsLoggedIn { get { return IsInitialized && store.LoggedIn; } }

		// Answers come on a later frame, as from the network.
		static void Later( Action a )
		{
			if ( !hooked ) {
				hooked = true;
				Engine.Tick += () => {
					var now = pending.ToList();
					pending.Clear();
					foreach ( var x in now )
						try { x(); } catch ( Exception e ) { Debug.LogException( e ); }
				};
			}
			pending.Add( a );
		}

		public static void Init( Action onInitComplete )
		{
			// Marks the SDK ready at once, with no app id, and calls back on a later tick. The
			// Facebook SDK needs the configured app id to initialize.
			if ( CurrentStore != null )
				initialized = true;
			Later( () => { if ( onInitComplete != null ) onInitComplete(); } );
		}

		public static void LogInWithReadPermissions( IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback )
		{
			// No login dialog is shown. The login succeeds unless the network is off or
			// FailNextLogin is set, and every requested permission is reported as granted. The
			// Facebook SDK instead asks the user, who may decline.
			Later( () => {
				var r = new Result();
				if ( FailNextLogin || Application.internetReachability == NetworkReachability.NotReachable ) {
					FailNextLogin = false;
					Fail( r, "Login failed" );
				}
				else {
					CurrentStore.LoggedIn = true;
					Save();
					r.Set( new Dictionary<string, object> { { "user_id", MyId }, { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "granted_permissions", permissions.ToList() } } );
				}
				if ( callback != null ) callback( r );
			} );
		}

		public static void LogOut()
		{
			CurrentStore.LoggedIn = false;
			Save();
		}

		public static void API( string query, HttpMethod method, FacebookDelegate<IGraphResult> callback )
		{
			Later( () => { var r = Graph( query, method ); if ( callback != null ) callback( r ); } );
		}

		static Dictionary<string, object> Person( User u )
		{
			return new Dictionary<string, object> { { "id", u.id }, { "name", u.name } };
		}

		const string Offline = "The Internet connection appears to be offline";

		static Result Fail( Result r, string message )
		{
			r.Set( new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } } );
			r.Error = message;
			return r;
		}

		// /{id}?fields=..., /{id}/picture, /me/apprequests and DELETE /{request id}.
		static Result Graph( string query, HttpMethod method )
		{
			var r = new Result();
			if ( Application.internetReachability == NetworkReachability.NotReachable )
				return Fail( r, Offline );
			if ( !IsLoggedIn )
				return Fail( r, "An active access token must be used to query information about the current user." );
			var s = CurrentStore;
			var q = query.Split( '?' );
			var path = q[0].Trim( '/' ).Split( '/' );
			var fieldsArg = q.Length > 1 ? q[1].Split( '&' ).FirstOrDefault( a => a.StartsWith( "fields=" ) ) : null;
			var fields = fieldsArg != null ? fieldsArg.Substring( 7 ).Split( ',' ) : new[] { "id", "name" };
			var id = path[0] == "me" ? s.Me.id : path[0];
			if ( method == HttpMethod.DELETE ) {
				int removed = s.Requests.RemoveAll( x => x.id == id && x.to == s.Me.id );
				Save();
				return removed > 0 ? r.Set( new Dictionary<string, object> { { "success", true } } ) : Fail( r, "Unsupported delete request. Object with ID '" + id + "' does not exist" );
			}
			var user = id == s.Me.id ? s.Me : s.Friends.FirstOrDefault( f => f.id == id );
			if ( user == null )
				return Fail( r, "Unsupported get request. Object with ID '" + id + "' does not exist" );
			if ( path.Length == 1 ) {
				var d = new Dictionary<string, object>();
				foreach ( var f in fields ) {
					if ( f == "id" || f == "name" ) d[f] = f == "id" ? user.id : user.name;
					else if ( f == "installed" ) d[f] = user.installed;
					// The friends edge lists only the friends who use the app.
					else if ( f == "friends" && user == s.Me ) d[f] = new Dictionary<string, object> { { "data", s.Friends.Where( x => x.installed ).Select( Person ).ToList() } };
				}
				return r.Set( d );
			}
			if ( path[1] == "picture" ) {
				// A blank grey 120 x 120 PNG stands for every profile picture.
				r.Texture = new Texture2D( 2, 2 );
				r.Texture.LoadImage( Convert.FromBase64String( BlankPicture ) );
				r.RawResult = "";
				return r;
			}
			if ( path[1] == "apprequests" && user == s.Me ) {
				var data = s.Requests.Where( x => x.to == s.Me.id ).Select( x => new Dictionary<string, object> {
					{ "id", x.id }, { "from", Person( s.Friends.FirstOrDefault( f => f.id == x.from ) ?? new User { id = x.from, name = "" } ) },
					{ "to", Person( s.Me ) }, { "data", x.data }, { "message", x.message } } ).ToList();
				return r.Set( new Dictionary<string, object> { { "data", data } } );
			}
			// Any other edge fails here, though the Graph API serves many more.
			return Fail( r, "Unknown path components: /" + path[1] );
		}

		/// <summary>Friend selector (to is null): picks every friend that matches the filters ("app_users",
		/// "app_non_users") and has not had a request with this data from the player yet; none left is a cancel.</summary>
		public static void AppRequest( string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null )
		{
			Later( () => {
				var s = CurrentStore;
				var r = new Result();
				var filter = filters == null ? null : filters.OfType<string>().FirstOrDefault();
				var ids = to != null ? to.ToList() : s.Friends.Where( f => ( filter != "app_users" || f.installed ) && ( filter != "app_non_users" || !f.installed )
					&& !s.Requests.Any( x => x.from == s.Me.id && x.to == f.id && x.data == data ) ).Select( f => f.id ).ToList();
				if ( Application.internetReachability == NetworkReachability.NotReachable )
					Fail( r, Offline );
				else if ( !IsLoggedIn )
					Fail( r, "Not logged in" );
				else if ( ids.Any( id => s.Friends.All( f => f.id != id ) ) )
					Fail( r, "Invalid recipient" );
				else if ( ids.Count == 0 ) {
					r.Cancelled = true;
					r.Set( new Dictionary<string, object> { { "cancelled", true } } );
				}
				else {
					var request = ( s.NextRequest++ ).ToString();
					foreach ( var id in ids )
						s.Requests.Add( new Request { id = request + "_" + id, from = s.Me.id, to = id, data = data, message = message } );
					Save();
					r.To = ids;
					r.Set( new Dictionary<string, object> { { "request", request }, { "to", ids } } );
				}
				if ( callback != null ) callback( r );
			} );
		}

		/// <summary>A request that sends an object (a gift) straight to the given friends.</summary>
		public static void AppRequest( string message, OGActionType actionType, string objectId, IEnumerable<string> to, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null )
		{
			// actionType, objectId and title are dropped, while the Facebook SDK attaches the
			// action and the object to the request.
			AppRequest( message, to, null, data, title, callback );
		}

		public static void LogAppEvent( string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null )
		{
			// Events are only kept in LoggedEvents and logged; the Facebook SDK sends them to
			// Facebook.
			var line = logEvent + " " + valueToSum + " " + string.Join( ",", ( parameters ?? new Dictionary<string, object>() ).Select( p => p.Key + "=" + p.Value ) );
			LoggedEvents.Add( line );
			Debug.Log( "FB.LogAppEvent " + line );
		}
	}

	public static class Utilities
	{
		public static bool TryGetValue<T>( IDictionary<string, object> dictionary, string key, out T value )
		{
			object o;
			if ( dictionary != null && dictionary.TryGetValue( key, out o ) && o is T ) {
				value = (T)o;
				return true;
			}
			value = default( T );
			return false;
		}
	}
}
