using System;

/// <summary>
/// One watched ad, kept in BaseData.AdsWatched for the frequency caps.
/// </summary>
public class AdHistory
{
	public AdPlacement placement;
	public long time;

	public JSONObject toJSON()
	{
		JSONObject res = new JSONObject();
		res.AddField("placement", placement.ToString());
		res.AddField("time", time);
		return res;
	}

	/// <summary>
	/// An unknown placement name reads as AdPlacement.none.
	/// </summary>
	public static AdHistory fromJSON(JSONObject json)
	{
		return new AdHistory {
			placement = json.asCustom("placement", f => (AdPlacement)Enum.Parse(typeof(AdPlacement), f.str), () => AdPlacement.none),
			time = json.asLong("time", () => 0)
		};
	}
}
