/*
 * Converts PlayerData to and from JSON on top of the base converter. Create builds a fresh
 * PlayerData stamped with the current time and feeds it an empty JSON object, so a new player gets
 * exactly the fallbacks used for keys missing from a save. fillBaseData reads every field with a
 * default lambda and hands lot and building states to the building loader; fillJson writes them
 * back, leaving out several fields while they sit at their default so loading restores the same
 * value. Three private helpers turn the collection fields into JSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Big;
using Zenject;
using UniRx;
using System.Linq;
using System.IO;

/// <summary>
/// Both fill methods cast the BaseData to PlayerData, so this converter is only meant to handle
/// PlayerData instances.
/// </summary>
public class PlayerDataLoader : BaseDataConverterImpl
{
    [Inject]
    private BuildingStateLoader buildingLoader;
    [Inject]
    private SaveLoad saveLoad;
    [Inject]
    private GameSettings gameSettings;
    [Inject]
    private TimeService timeService;

    // This is done to improve backwards and upwards compatibility
    // All Properties must have a default value in this method
    public override BaseData Create()
    {
        PlayerData defaultInstance = new PlayerData(timeService.NowTicks());
        // An empty JSONObject has no keys, so every read takes its fallback: for example
        // LifetimeConstructed becomes 1 and SuitcasePrice becomes the settings' initial suitcase
        // cost.
        this.fillBaseData(new JSONObject(), defaultInstance);
        return defaultInstance;
    }

    public override void fillBaseData(JSONObject json, BaseData baseData)
    {
        // Base fields are filled first, before the PlayerData-specific ones below.
        base.fillBaseData(json, baseData);

        var playerData = ((PlayerData)baseData);

        playerData.Money.Value                       = json.asBigDouble("Money", () => 0);
        playerData.Gems.Value                        = json.asLong("Gems", () => 0);
        playerData.Love.Value                        = json.asBigDouble("Love", () => 0);
        playerData.LifetimeMoney.Value               = json.asBigDouble("LifetimeMoney", () => 0);
        playerData.LifetimeGems.Value                = json.asLong("LifetimeGems", () => 0);
        playerData.LifetimeLove.Value                = json.asBigDouble("LifetimeLove", () => 0);
        playerData.LifetimeSuitcasesFound.Value      = json.asInt("LifetimeSuitcasesFound", () => 0);
        playerData.LifetimeSuitcases.Value           = json.asInt("LifetimeSuitcases", () => 0);
        playerData.LifetimeInvestments.Value         = json.asInt("LifetimeInvestments", () => 0);
        playerData.LifetimePowers.Value              = json.asInt("LifetimePowers", () => 0);
        playerData.LifetimeTaxbreaks.Value           = json.asInt("LifetimeTaxbreaks", () => 0);
        playerData.LifetimeCarnivals.Value           = json.asInt("LifetimeCarnivals", () => 0);
        // Unlike the other lifetime counters this one defaults to 1, not 0.
        playerData.LifetimeConstructed.Value         = json.asInt("LifetimeConstructed", () => 1);
        playerData.TutorialStep.Value                = json.asInt("TutorialStep", () => 0);
        playerData.Experience.Value                  = json.asFloat("Experience", () => 0);
        // The players built by JSONToFBPlayers are copied into a new Dictionary, and an empty one
        // is used when the key is absent.
        playerData.FBPlayers                         = json.asCustom("FBPlayers", (f) => new Dictionary<string, FBPlayer>(FBPlayer.JSONToFBPlayers(f)), () => new Dictionary<string, FBPlayer>());
        playerData.FriendsInvited.Value              = json.asLong("FriendsInvited", () => 0);
        playerData.UnlockedAchievementIDs            = json.asCustom("UnlockedAchievementIDs", f => new ReactiveCollection<string>(AchievementService.JSONToAchievementIDs(f)), () => new ReactiveCollection<string>());
        playerData.AchievementServicePermissionState = json.asBool("AchievementServicePermissionState", () => default(bool));
        // "none" is the value when no version has been stored.
        playerData.AchievementPermissionAskedVersion = json.asString("AchievementPermissionAskedVersion", () => "none");
        playerData.CoinUpgrades.Value                = json.asInt("CoinUpgrades", () => 0);
        playerData.LoveUpgrades.Value                = json.asInt("LoveUpgrades", () => 0);
        playerData.BuildingsErected.Value            = json.asInt("BuildingsErected", () => 0);
        playerData.TaxbreakTimer.Value               = json.asFloat("TaxbreakTimer", () => 0);
        playerData.DurableTaxbreakMultiplier.Value   = json.asFloat("DurableTaxbreakMultiplier", () => 1);
        playerData.AdsInSession                      = json.asInt("AdsInSession", () => 0);
        playerData.UnopenedSuitcases.Value           = json.asInt("UnopenedSuitcases", () => 0);
        // The fallback comes from settings, matching fillJson, which writes this key only when the
        // price is above that same cost.
        playerData.SuitcasePrice.Value               = json.asBigDouble("SuitcasePrice", () => gameSettings.NormalSuitcaseInitialCoinCost);
        playerData.CityGlobalMultiplier.Value        = json.asInt("CityGlobalMultiplier", () => 1);
        // A missing CityState still goes through LoadLotStates, given an empty JSON array, so the
        // list is always built by the loader rather than left null.
        playerData.CityState                         = json.asCustom("CityState", f => buildingLoader.LoadLotStates(f), () => buildingLoader.LoadLotStates(JSONObject.Create(JSONObject.Type.ARRAY)));
        playerData.BuildingStates                    = json.asCustom ("BuildingStates", f => buildingLoader.LoadBuildingStates(f), () => buildingLoader.LoadBuildingStates(JSONObject.Create(JSONObject.Type. ARRAY)));
        playerData.LifeTimeGiftsSent                 = json.asInt("LifeTimeGiftsSent", () => 0);
        playerData.LifeTimeGiftsOpened               = json.asInt("LifeTimeGiftsOpened", () => 0);
        playerData.GiftsPopUpTimeStamp               = json.asLong ("GiftsPopUpTimeStamp", () => 0);
        playerData.DevGiftsOpened                    = json.asCustom("DevGiftsOpened", (f) => new List<string> (GiftingService.JSONToDevGiftIDs (f)), () => new List<string> ());
        // Defaults to -1 rather than 0, so a missing key reads differently from a stored 0.
        playerData.ZaltatiaInfoSeen.Value            = json.asInt ("ZaltatiaInfoSeen", () => -1);
    }

    public override void fillJson(JSONObject json, BaseData baseData)
    {
        // Base fields are written first, mirroring the order in fillBaseData.
        base.fillJson(json, baseData);

        var playerData = (PlayerData)baseData;
        // BigDouble values are stored as strings via ToString and read back with asBigDouble.
        json.AddField("Money",                   playerData.Money.Value.ToString());
        // Gems is written only when positive; on load a missing key falls back to 0, so zero still
        // round-trips, and a negative value also comes back as 0.
        if (playerData.Gems.Value > 0)
            json.AddField("Gems", playerData.Gems.Value);
        json.AddField("Love",                    playerData.Love.Value.ToString());
        json.AddField("LifetimeMoney",           playerData.LifetimeMoney.Value.ToString());
        if (playerData.LifetimeGems.Value > 0)
            json.AddField("LifetimeGems", playerData.LifetimeGems.Value);
        json.AddField("LifetimeLove",            playerData.LifetimeLove.Value.ToString());
        json.AddField("LifetimeSuitcasesFound",  playerData.LifetimeSuitcasesFound.Value);
        json.AddField("LifetimeSuitcases",       playerData.LifetimeSuitcases.Value);
        json.AddField("LifetimeInvestments",     playerData.LifetimeInvestments.Value);
        json.AddField("LifetimePowers",          playerData.LifetimePowers.Value);
        json.AddField("LifetimeTaxbreaks",       playerData.LifetimeTaxbreaks.Value);
        json.AddField("LifetimeCarnivals",       playerData.LifetimeCarnivals.Value);
        json.AddField("LifetimeConstructed",     playerData.LifetimeConstructed.Value);
        json.AddField("TutorialStep",            playerData.TutorialStep.Value);
        json.AddField("Experience",              playerData.Experience.Value);
        json.AddField("FBPlayers",               this.FBPlayersToJSON(playerData));
        json.AddField("FriendsInvited",          playerData.FriendsInvited.Value);
        json.AddField("UnlockedAchievementIDs",  this.UnlockedAchievementIDsToJSON(playerData));
        json.AddField("AchievementServicePermissionState",  playerData.AchievementServicePermissionState);
        json.AddField("AchievementPermissionAskedVersion",  playerData.AchievementPermissionAskedVersion);
        // The same rule as Gems: zero upgrade counts are left out and load back as 0.
        if (playerData.CoinUpgrades.Value > 0)
            json.AddField("CoinUpgrades", playerData.CoinUpgrades.Value);
        if (playerData.LoveUpgrades.Value > 0)
            json.AddField("LoveUpgrades", playerData.LoveUpgrades.Value);
        if (playerData.BuildingsErected.Value > 0)
            json.AddField("BuildingsErected", playerData.BuildingsErected.Value);
        json.AddField("TaxbreakTimer",           playerData.TaxbreakTimer.Value);
        json.AddField("DurableTaxbreakMultiplier", playerData.DurableTaxbreakMultiplier.Value);
        json.AddField("UnopenedSuitcases",       playerData.UnopenedSuitcases.Value);
        // Only a price above the initial cost is saved; any other price loads back as the initial
        // cost, e.g. a price equal to the initial cost writes nothing and reloads unchanged.
        if (playerData.SuitcasePrice.Value > gameSettings.NormalSuitcaseInitialCoinCost)
        json.AddField("SuitcasePrice",           playerData.SuitcasePrice.Value.ToString());
        json.AddField("CityGlobalMultiplier",    playerData.CityGlobalMultiplier.Value);
        // Lots with construction level 0 or below are left out; on load LoadLotStates receives
        // only the saved ones.
        json.AddField("CityState", new JSONObject (playerData.CityState.Where (s => s.ConstructionLevel.Value > 0).Select(bs => bs.toJSON()).ToArray()));
        // Likewise only buildings with level above 0 are saved.
        json.AddField("BuildingStates", new JSONObject (playerData.BuildingStates.Where(s=>s.Level.Value>0).Select(bs=>bs.toJSON()).ToArray()));
        // These gift fields are plain values rather than reactive properties, so they are written
        // without .Value.
        json.AddField("LifeTimeGiftsSent",      playerData.LifeTimeGiftsSent);
        json.AddField("LifeTimeGiftsOpened",    playerData.LifeTimeGiftsOpened);
        json.AddField("GiftsPopUpTimeStamp",    playerData.GiftsPopUpTimeStamp);
        json.AddField("DevGiftsOpened",         this.DevGiftIDsToJSON(playerData));
        json.AddField("ZaltatiaInfoSeen",       playerData.ZaltatiaInfoSeen.Value);
    }

    /// <summary>
    /// Each ID is appended with Add as an unnamed string element;
    /// AchievementService.JSONToAchievementIDs reads this shape back on load.
    /// </summary>
    private JSONObject UnlockedAchievementIDsToJSON(PlayerData pd)
    {
        var output = new JSONObject(JSONObject.Type.OBJECT);
        foreach (var achievementID in pd.UnlockedAchievementIDs)
            output.Add(JSONObject.CreateStringObject(achievementID));
        return output;
    }

    /// <summary>
    /// Each entry is stored under its dictionary key as an object with five fields, the shape
    /// FBPlayer.JSONToFBPlayers reads on load.
    /// </summary>
    private JSONObject FBPlayersToJSON(PlayerData Player)
    {
        var output = new JSONObject(JSONObject.Type.OBJECT);
        foreach (KeyValuePair<string, FBPlayer> item in Player.FBPlayers)
        {
            JSONObject tempJSON = new JSONObject(JSONObject.Type.OBJECT);
            tempJSON.AddField("Id", item.Value.Id);
            tempJSON.AddField("Name", item.Value.Name);
            tempJSON.AddField("Playing", item.Value.Playing);
            tempJSON.AddField("Invited", item.Value.Invited);
            tempJSON.AddField("GiftTimeStamp", item.Value.GiftTimeStamp);
            output.AddField(item.Key, tempJSON);
        }
        return output;
    }

    /// <summary>
    /// Same shape as the achievement list: unnamed string elements read back by
    /// GiftingService.JSONToDevGiftIDs.
    /// </summary>
    private JSONObject DevGiftIDsToJSON(PlayerData Player)
    {
        var output = new JSONObject(JSONObject.Type.OBJECT);
        foreach (string item in Player.DevGiftsOpened)
        {
            output.Add(JSONObject.CreateStringObject(item));
        }
        return output;
    }
}
