// Stand-in for the game's cloud-save server: one save envelope per user, kept in files in a folder and served through the WWW stand-in.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using UnityEngine;

public static class CloudSaveServer
{
	/// <summary>Serves {url}saved-game/{app id}/{user id}/{platform}?access_token=..&amp;t=..[&amp;forceSave=true]
	/// and keeps the saves in folder, so runs that share the folder share the cloud.</summary>
	public static void Register( string url, string folder )
	{
		Engine.RegisterServer( url, request => Handle( url, folder, request ) );
	}

	static WWWResponse Reply( int status, string text )
	{
		return new WWWResponse { status = status, text = text };
	}

	static WWWResponse Handle( string url, string folder, WWWRequest request )
	{
		var parts = request.url.Substring( url.Length ).Split( '?' );
		var path = parts[0].Split( '/' );
		var query = parts.Length > 1 ? parts[1].Split( '&' ) : new string[0];
		if ( path.Length != 4 || path[0] != "saved-game" )
			return Reply( 404, "404 Not Found" );
		if ( !query.Any( q => q.StartsWith( "access_token=" ) && q.Length > 13 ) )
			return Reply( 401, "401 Unauthorized: no access token" );
		var file = Path.Combine( folder, string.Join( "_", path.Skip( 1 ).Select( Uri.EscapeDataString ) ) + ".json" );
		var stored = File.Exists( file ) ? JsonNode.Parse( File.ReadAllText( file ) ).AsObject() : null;
		var now = DateTime.UtcNow.Ticks;
		if ( request.method == "GET" ) {
			if ( stored == null )
				return Reply( 404, "404 Not Found: no saved game" );
			stored["ServerTimestamp"] = now;
			return Reply( 200, stored.ToJsonString() );
		}
		var save = JsonNode.Parse( Encoding.UTF8.GetString( request.body ) ).AsObject();
		var originator = (string)save["OriginatorId"];
		// A plain save may not replace a save that another device made; the game then lets the
		// player choose and uploads the choice with forceSave.
		if ( stored != null && !query.Contains( "forceSave=true" ) && (string)stored["OriginatorId"] != originator )
			return Reply( 409, "409 Conflict: the saved game comes from another device" );
		// Kept per device: its last save time on its own clock. Kept per save: how far the saving
		// device's clock ran ahead of the server's.
		long deviceTicks = (long)save["SaveDeviceTicks"];
		if ( stored != null )
			foreach ( var kv in stored.Where( kv => kv.Key.StartsWith( "OriginatorDeviceTicks-" ) ).ToList() )
				save[kv.Key] = kv.Value.DeepClone();
		save["OriginatorDeviceTicks-" + originator] = deviceTicks;
		save["SaveDeviceOffset"] = deviceTicks - now;
		Directory.CreateDirectory( folder );
		File.WriteAllText( file, save.ToJsonString() );
		return Reply( 200, "{}" );
	}
}
