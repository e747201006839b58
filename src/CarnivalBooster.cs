/*
 * Describes one carnival milestone reward: its kind, the fraction of the tap bar at which it
 * triggers, and its amount. It also builds such milestones from JSON. FromJSONArray maps each
 * element through FromJSON and keeps only the successes, because FromJSON turns any exception
 * during extraction into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CarnivalBooster
{
  public CarnivalBoosterType Type;
  public float TriggerPoint;
  public float Amount;

  public static CarnivalBoosterType toBoosterType( string raw )
  {
    // Enum.Parse is case-sensitive and throws for a name that is not a member; if that reaches
    // FromJSON, the element becomes null.
    return ( CarnivalBoosterType ) Enum.Parse( typeof( CarnivalBoosterType ), raw );
  }

  public static List< CarnivalBooster > FromJSONArray( JSONObject json )
  {
    return json.list.Select( bs => FromJSON( bs ) ).Where( e => e != null ).ToList();
  }

  public static CarnivalBooster FromJSON( JSONObject json )
  {
    try
    {
      var instance = new CarnivalBooster();
      instance.Type = JSONExtracting.asCustom( json, "Type", f => toBoosterType( f.str ), JSONExtracting.toError<CarnivalBoosterType>( json, string.Empty ) );
      instance.TriggerPoint = JSONExtracting.asFloat( json, "TriggerPoint", JSONExtracting.toError< float >( json, string.Empty ) );
      instance.Amount = JSONExtracting.asFloat( json, "Amount", JSONExtracting.toError< float >( json, string.Empty ) );

      return instance;
    }
    catch( Exception )
    {
      return null;
    }
  }
}
