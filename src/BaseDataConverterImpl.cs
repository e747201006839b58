/*
 * Converts BaseData to and from JSON, one key per field. Create makes a BaseData stamped with the
 * current ticks and runs it through fillBaseData with an empty JSON object. Every field then takes
 * its fallback, so a new player matches a load that has no keys. fillJson writes the same keys, so
 * reading its output back with fillBaseData gives the same values.
 */
using System.Linq;
using UniRx;
using Zenject;

/// <summary>
/// Maps BaseData to and from the save JSON. A missing key falls back to a new player's value; the
/// ids and times fall back to those the instance was made with.
/// </summary>
public class BaseDataConverterImpl : BaseDataConverter
{
	/// <summary>
	/// Must be injected before Create is called, since Create reads it first.
	/// </summary>
	[Inject]
	private TimeService timeService;

	public virtual BaseData Create()
	{
		// The only outside input a new object gets is the current tick count from timeService.
		BaseData defaultInstance = new BaseData(timeService.NowTicks());
		this.fillBaseData(new JSONObject(), defaultInstance);
		return defaultInstance;
	}

	public virtual void fillBaseData(JSONObject json, BaseData baseData)
	{
		// Every field is overwritten, even on a loaded object. A missing key resets a field to its
		// fallback, and only the fallbacks that read baseData keep the current value.
		baseData.playerId                  = json.asString("playerId", () => baseData.playerId);
		// dataVersion and SaveFileVersion fall back to 0, not to the object's own value.
		baseData.dataVersion               = json.asLong("dataVersion", () => 0);
		baseData.originatorId              = json.asString("originatorId", () => baseData.originatorId);
		baseData.DeviceName                = json.asString("DeviceName", () => baseData.DeviceName);
		baseData.Language                  = json.asString("Language", () => null);
		// Sound and music default to on, and the other flags to off.
		baseData.SoundsOn.Value            = json.asBool("SoundsOn", () => true);
		baseData.MusicOn.Value             = json.asBool("MusicOn", () => true);
		baseData.SessionNumber.Value       = json.asInt("SessionNumber", () => 0);
		// Stored as an int and cast back without a range check, so any number becomes a
		// ReviewStates value.
		baseData.ReviewState.Value         = (BaseData.ReviewStates)json.asInt("ReviewState", () => (int)BaseData.ReviewStates.Pending);
		baseData.LastVersionReviewed       = json.asString("LastVersionReviewed", () => string.Empty);
		baseData.HasReviewed.Value         = json.asBool("HasReviewed", () => false);
		baseData.LastSaved                 = json.asLong("LastSaved", () => baseData.LastSaved);
		baseData.LastSavedBy               = json.asString("LastSavedBy", () => string.Empty);
		baseData.LastSessionStart.Value    = json.asLong("LastSessionStart", () => baseData.LastSessionStart.Value);
		baseData.SumOfPreviousSessionTimes.Value = json.asLong("SumOfPreviousSessionTimes", () => 0);
		baseData.InstallTime               = json.asLong("InstallTime", () => baseData.InstallTime);
		baseData.DaysRetained.Value        = json.asInt("DaysRetained", () => 0);
		// Each list element goes through AdHistory.fromJSON. The collection is replaced by a new
		// instance, so subscribers of the old one see none of the loaded entries.
		baseData.AdsWatched                = json.asCustom("AdsWatched", f => new ReactiveCollection<AdHistory>(f.list.Select(AdHistory.fromJSON)), () => new ReactiveCollection<AdHistory>());
		baseData.AdsInSession              = json.asInt("AdsInSession", () => 0);
		baseData.AdsInLifetime             = json.asInt("AdsInLifetime", () => 0);
		baseData.NotificationDecision.Value = json.asBool("NotificationDecision", () => false);
		baseData.FBId.Value                = json.asString("FBId", () => string.Empty);
		baseData.PurchasesMade.Value       = json.asInt("PurchasesMade", () => 0);
		baseData.SaveFileVersion           = json.asLong("SaveFileVersion", () => 0);
		baseData.TuneIsOldUser             = json.asBool("TuneIsOldUser", () => false);
	}

	public virtual void fillJson(JSONObject json, BaseData baseData)
	{
		json.AddField("playerId",              baseData.playerId);
		json.AddField("dataVersion",           baseData.dataVersion);
		json.AddField("originatorId",          baseData.originatorId);
		json.AddField("DeviceName",            baseData.DeviceName);
		// A null language is left out and reads back as null.
		if (baseData.Language != null)
			json.AddField("Language", baseData.Language);
		json.AddField("SoundsOn",              baseData.SoundsOn.Value);
		json.AddField("MusicOn",               baseData.MusicOn.Value);
		json.AddField("SessionNumber",         baseData.SessionNumber.Value);
		// Written as its int, the form read back in fillBaseData.
		json.AddField("ReviewState",           (int)baseData.ReviewState.Value);
		json.AddField("LastVersionReviewed",   baseData.LastVersionReviewed);
		json.AddField("HasReviewed",           baseData.HasReviewed.Value);
		json.AddField("LastSaved",             baseData.LastSaved);
		json.AddField("LastSavedBy",           baseData.LastSavedBy);
		json.AddField("LastSessionStart",      baseData.LastSessionStart.Value);
		json.AddField("SumOfPreviousSessionTimes", baseData.SumOfPreviousSessionTimes.Value);
		json.AddField("InstallTime",           baseData.InstallTime);
		json.AddField("DaysRetained",          baseData.DaysRetained.Value);
		// A JSON array holding each entry's toJSON, the list that fillBaseData reads back through
		// f.list.
		json.AddField("AdsWatched",            new JSONObject(baseData.AdsWatched.Select(a => a.toJSON()).ToArray()));
		json.AddField("AdsInSession",          baseData.AdsInSession);
		json.AddField("AdsInLifetime",         baseData.AdsInLifetime);
		json.AddField("NotificationDecision",  baseData.NotificationDecision.Value);
		json.AddField("FBId",                  baseData.FBId.Value);
		json.AddField("PurchasesMade",         baseData.PurchasesMade.Value);
		json.AddField("SaveFileVersion",       baseData.SaveFileVersion);
		json.AddField("TuneIsOldUser",         baseData.TuneIsOldUser);
	}
}
