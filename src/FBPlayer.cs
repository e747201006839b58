/*
 * Holds a Facebook friend's id, name, playing and invited flags, gift time stamp and picture, and
 * builds a set of them keyed by id from a JSON object. JSONToFBPlayers reads each entry through
 * JSONToFBPlayer.
 */
using System.Collections.Generic;
using UnityEngine;

public class FBPlayer
{
    public FBPlayer( string id = "", string name = "", bool playing = false, bool invited = false )
    {
        Id = id;
        Name = name;
        Playing = playing;
        Invited = invited;
		GiftTimeStamp = 0;
    }

    public string Id{ get; set; }
    public bool Playing{ get; set; }
    public bool Invited{ get; set; }
    public string Name{ get; set; }
    public Texture2D ProfilePicture{ get; set; }
	public long GiftTimeStamp{ get; set; }

    /// <summary>
    /// Each key of the object becomes the dictionary key for the player built from its value.
    /// </summary>
    public static Dictionary< string, FBPlayer > JSONToFBPlayers( JSONObject obj )
    {
        Dictionary< string, FBPlayer > fbPlayers = new Dictionary< string, FBPlayer >();
        foreach( var key in obj.keys )
        {
            fbPlayers.Add( key, JSONToFBPlayer( obj[ key ] ) );
        }
        return fbPlayers;  
    }

    /// <summary>
    /// A missing field takes the default its lambda returns; ProfilePicture is never read from
    /// JSON.
    /// </summary>
    static FBPlayer JSONToFBPlayer( JSONObject player )
    {
        FBPlayer newFBPlayer = new FBPlayer( string.Empty, string.Empty, false, false );
        
        newFBPlayer.Id  = JSONExtracting.asString( player , "Id", () => string.Empty );
        newFBPlayer.Name  = JSONExtracting.asString( player , "Name", () => string.Empty );
        newFBPlayer.Playing  = JSONExtracting.asBool( player , "Playing", () => false );
        newFBPlayer.Invited  = JSONExtracting.asBool( player , "Invited", () => false );
		newFBPlayer.GiftTimeStamp  = JSONExtracting.asLong( player , "GiftTimeStamp", () => 0L );

        return newFBPlayer;
    }
}
