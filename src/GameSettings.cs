using System;
using System.Collections.Generic;
using System.Linq;
using Big;


[Serializable]
public class GameSettings : BaseSettings
{
    /// <summary>
    /// Compile-time constants, so no server payload can change them.
    /// </summary>
    public const long DATA_VERSION = 1L;
    public const long SAVE_FILE_VERSION = 1L;
    public const bool MANAGE_ANDROID_PERSISTENT_DATA_PATH = true;

    // set to true if testing night farm with debug
    public const bool OVERRIDE_UTC_WITH_LOCAL_TIME = false;
    /// <summary>
    /// Building visuals stop at this level even if the economy allows higher upgrade levels.
    /// </summary>
    public const int MAX_VISUAL_BUILDING_LEVEL = 4;


    //**************************************
    //Play Settings
    //**************************************

    public bool DebugBuild;
    
    
    //**************************************
    //Operational Settings
    //**************************************
    
    public OmniataSettings Omniata = new OmniataSettings();
    public FlurrySettings Flurry = new FlurrySettings();    

    //**************************************
    //Design Variables
    //**************************************
    
    // Taxbreak related.
    public float TaxbreakDuration = TimeUtil.HOUR * 4;
    /// <summary>
    /// Each extension adds two hours, but the total is meant to stay within TaxbreakMaxDuration.
    /// From the four-hour base, that leaves room for four extensions: 4 + 2 × 4 = 12 hours.
    /// </summary>
    public float TaxbreakExtendTime = TimeUtil.HOUR * 2;
    /// <summary>
    /// While a taxbreak runs, profit is multiplied by this factor.
    /// </summary>
    public float TaxbreakBonusX = 2;
    public float TaxbreakMaxDuration = TimeUtil.HOUR * 12;
    
    // Carnival related.
    public float CarnivalDuration = 20;
    /// <summary>
    /// Each friend adds 2%. The bonus is bounded by MaxFriendBonusX.
    /// </summary>
    public float FriendBonusX = 0.02f;
    public float MaxFriendBonusX = 10;

    //Hard Cap Upgrades
    public BigDouble CoinUpgradeInitialCost = 250000;
    /// <summary>
    /// A value of 1 leaves the cost flat between upgrade steps when it is used as a growth factor.
    /// </summary>
    public float CoinUpgradeCostMultiplier = 1;
    
    public BigDouble LoveUpgradeInitialCost = 10;
    public float LoveUpgradeCostMultiplier = 1;


    // Prestige related.
    public int PrestigeProfitMultiplierBasePercentage = 2;
    /// <summary>
    /// These three values, with PrestigePointFormulaRoot, shape the prestige point formula.
    /// Changing one shifts the points awarded at every level.
    /// </summary>
    public int PrestigePointFormulaDenominatorExp = 16;
    public int PrestigePointFormulaIntersect = 15;
	/// <summary>
	/// The review prompt first appears at this prestige count, then again every
	/// DelayInPrestigesForReview prestiges: 7, 17, 27 and so on.
	/// </summary>
	public int FirstPrestigeNumberForReview = 7;
	public int DelayInPrestigesForReview = 10;
    public float PrestigePointFormulaRoot = 0.4f;

    //The name of the app we should direct our players to.
    public string XPromotedApp = "FARMAWAY";
    
    //The adress of the facebook page.
    public string FacebookPage = "https://www.facebook.com/samplegamepage/";
    
    //Carnival STAB Piecewise Breadpoints    
    public float CarnivalMaxTapsMultiplier = 0.9f;
    /// <summary>
    /// Taps per second per plot at which carnival tapping reaches its cap. It works together with
    /// CarnivalMaxTapsMultiplier as a breakpoint.
    /// </summary>
    public float CarnivalMaxTapsPerSecondsPerPlot = 5;
    
    //Carnival booster configuration
    public List<CarnivalBooster> CarnivalBoosters = DefaultCarnivalBoosters(); 


    //Gem Conversion
    public PiecewiseLinearFunction TimeToGems = DefaultTimeToGems();

    //PowerDisableMultipler
    public float PowerShortageProfitMultiplier = 0.5f;
    
    // Suit cases
    public float NormalSuitcaseChanceFromAd = 0.5f;    
    /// <summary>
    /// The chance per collect is small because collects happen far more often than ads or
    /// prestiges.
    /// </summary>
    public float NormalSuitcaseChanceFromCollect = 0.00025f;
    public float NormalSuitcaseChanceFromPrestige = 0.1f;
    public BigDouble NormalSuitcaseInitialCoinCost = 100000;
    /// <summary>
    /// With a factor of 10, successive normal suitcases cost 100000, 1000000, 10000000 coins.
    /// </summary>
    public float NormalSuitcasePriceMultiplier = 10;
    public int SilverSuitcaseGemCost = 500;
    public int GoldSuitcaseGemCost = 800;
    public int NormalSuitcaseItemCount = 3;
    public int SilverSuitcaseItemCount = 4;
    public int GoldSuitcaseItemCount = 6;
    
    // Instabuild
    public int InstaFixMinimumPrice = 1;    
    
    // Gifts
    public float GiftingPopupCooldown = TimeUtil.DAY * 1;
    /// <summary>
    /// Cooldown durations are in the same time units as TimeUtil.
    /// </summary>
    public float GiftSendCooldown = TimeUtil.DAY * 1;
    public long GiftMinCoins = 1000;
    public long GiftMinLove = 3;    
    
    // Oauth settings
	public string CloudSyncUrl = "https://cloudsync.example/"; 
    public string FacebookAppId = "YOUR_FACEBOOK_APP_ID";

    /// <summary>
    /// Getter-only members return fixed values and are not assigned from JSON.
    /// </summary>
    public string UnityAdsAppId
    {
        get { return "YOUR_UNITY_ADS_GAME_ID"; }
    }

    public string AdColonyZoneId { get; } = "YOUR_ADCOLONY_ZONE_ID";
    public string AdColonyAppId { get; } = "YOUR_ADCOLONY_APP_ID";
    public string AdColonyAppVersion { get; } = "version:1.0,store:google";

    public int OmniataChannelConfigId { get; } = 5;

    public string MinimumSupportedVersionIos = "0.1";
    public string MinimumSupportedVersionAndroid = "0.1";
    /// <summary>
    /// Returns the value for the platform the game is built for.
    /// </summary>
    public string MinimumSupportedVersion {
#if UNITY_IOS
        get { return MinimumSupportedVersionIos; }
#else
        get { return MinimumSupportedVersionAndroid; }
#endif
    }
    public string IosUpdateUrl = "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID";
    public string AndroidUpdateUrl = "market://details?id=com.selnevan.city";

    public BigDouble MinimumLoveInitiallyFromBuilding = 50;
    /// <summary>
    /// Not user-visible text, only a tuning value.
    /// </summary>
    public float MinimumLoveRelativeFromBuilding = 0.8f; //This is relative to upgrade level, I.E. lvl 2 = 120% of base love from buildings
    /// <summary> This number seperates love strings ie 1->10 = 1 love, 10->100=2 love etc.</summary>
    public float loveNormalizer = 2f; 
    /// <summary> Blueprints level one is at 500, level 2 is 1000, level 3 is 2000 etc </summary>
    public int AdditionalBlueprintRequirement = 500; 
    /// <summary> How much bonus we get per additional blueprint requirment </summary>
    public int AdditionalBlueprintBonus = 20000; 

    
    /// <summary>
    /// Builds a fresh instance rather than changing the defaults, so the defaults object stays as
    /// it was and can be reused. Each key missing from the server JSON falls back to the same field
    /// on defaults, so a partial payload is fine.
    /// </summary>
    public static GameSettings JSONToSettings(JSONObject j, GameSettings defaults) {
        GameSettings settings = new GameSettings();
        settings.DebugBuild = JSONExtracting.asBool(j, "DebugBuild", () => defaults.DebugBuild);
        settings.TaxbreakDuration = JSONExtracting.asFloat(j, "TaxbreakDuration", () => defaults.TaxbreakDuration);
        settings.TaxbreakBonusX = JSONExtracting.asFloat(j, "TaxbreakBonusX", () => defaults.TaxbreakBonusX);
        settings.TaxbreakExtendTime = JSONExtracting.asFloat(j, "TaxbreakExtendTime", () => defaults.TaxbreakExtendTime);
        settings.TaxbreakMaxDuration = JSONExtracting.asFloat(j, "TaxbreakMaxDuration", () => defaults.TaxbreakMaxDuration);
        settings.CarnivalDuration = JSONExtracting.asFloat(j, "CarnivalDuration", () => defaults.CarnivalDuration);
        settings.FriendBonusX = JSONExtracting.asFloat(j, "FriendBonusX", () => defaults.FriendBonusX);
        settings.MaxFriendBonusX = JSONExtracting.asFloat(j, "MaxFriendBonusX", () => defaults.MaxFriendBonusX);
        settings.CoinUpgradeInitialCost = JSONExtracting.asBigDouble(j, "CoinUpgradeInitialCost", () => defaults.CoinUpgradeInitialCost);
        settings.CoinUpgradeCostMultiplier = JSONExtracting.asFloat(j, "CoinUpgradeCostMultiplier", () => defaults.CoinUpgradeCostMultiplier);
        settings.LoveUpgradeInitialCost = JSONExtracting.asBigDouble(j, "LoveUpgradeInitialCost", () => defaults.LoveUpgradeInitialCost);
        settings.LoveUpgradeCostMultiplier = JSONExtracting.asFloat(j, "LoveUpgradeCostMultiplier", () => defaults.LoveUpgradeCostMultiplier);
        settings.PrestigeProfitMultiplierBasePercentage = JSONExtracting.asInt(j, "PrestigeProfitMultiplierBasePercentage", () => defaults.PrestigeProfitMultiplierBasePercentage);
        settings.PrestigePointFormulaDenominatorExp = JSONExtracting.asInt(j, "PrestigePointFormulaDenominatorExp", () => defaults.PrestigePointFormulaDenominatorExp);
        settings.PrestigePointFormulaRoot = JSONExtracting.asFloat(j, "PrestigePointFormulaRoot", () => defaults.PrestigePointFormulaRoot);
        settings.PrestigePointFormulaIntersect = JSONExtracting.asInt(j, "PrestigePointFormulaIntersect", () => defaults.PrestigePointFormulaIntersect);
        settings.XPromotedApp = JSONExtracting.asString(j, "XPromotedApp", () => defaults.XPromotedApp);
        settings.FacebookPage = JSONExtracting.asString(j, "FacebookPage", () => defaults.FacebookPage);
        settings.CarnivalMaxTapsMultiplier = JSONExtracting.asFloat(j, "CarnivalMaxTapsMultiplier", () => defaults.CarnivalMaxTapsMultiplier);
        settings.CarnivalMaxTapsPerSecondsPerPlot = JSONExtracting.asFloat(j, "CarnivalMaxTapsPerSecondsPerPlot", () => defaults.CarnivalMaxTapsPerSecondsPerPlot);
        // Boosters and the gem curve are replaced as whole objects. A server list replaces the
        // whole default list rather than merging entry by entry.
        settings.CarnivalBoosters = JSONExtracting.asCustom(j, "CarnivalBoosters", lst => CarnivalBooster.FromJSONArray(lst), () => defaults.CarnivalBoosters);
        settings.TimeToGems = JSONExtracting.asCustom(j, "TimeToGems", lst => PiecewiseLinearFunction.FromJSONArray(lst), () => defaults.TimeToGems);
        settings.PowerShortageProfitMultiplier = JSONExtracting.asFloat(j, "PowerShortageProfitMultiplier", () => defaults.PowerShortageProfitMultiplier);
        settings.MinimumSupportedVersionIos = JSONExtracting.asString(j, "MinimumSupportedVersionIos",() => defaults.MinimumSupportedVersionIos);
        settings.MinimumSupportedVersionAndroid = JSONExtracting.asString(j, "MinimumSupportedVersionAndroid", () => defaults.MinimumSupportedVersionAndroid);
        settings.IosUpdateUrl = JSONExtracting.asString(j, "IosUpdateUrl", () => defaults.IosUpdateUrl);
        settings.AndroidUpdateUrl = JSONExtracting.asString(j, "AndroidUpdateUrl", () => defaults.AndroidUpdateUrl);
        // The server keys for suitcases use "Box" names, not the field names. Renaming either side
        // silently drops the override and leaves the default in place.
        settings.NormalSuitcaseChanceFromAd = JSONExtracting.asFloat(j, "NormalBoxChanceFromAd", () => defaults.NormalSuitcaseChanceFromAd);
        settings.NormalSuitcaseChanceFromCollect = JSONExtracting.asFloat(j, "NormalBoxChanceFromCollect", () => defaults.NormalSuitcaseChanceFromCollect);
        settings.NormalSuitcaseChanceFromPrestige = JSONExtracting.asFloat(j, "NormalBoxChanceFromPrestige", () => defaults.NormalSuitcaseChanceFromPrestige);
        settings.NormalSuitcaseInitialCoinCost = JSONExtracting.asBigDouble(j, "NormalBoxInitialCoinCost", () => defaults.NormalSuitcaseInitialCoinCost);
        settings.NormalSuitcasePriceMultiplier = JSONExtracting.asFloat(j, "NormalBoxPriceMultiplier", () => defaults.NormalSuitcasePriceMultiplier);
        settings.SilverSuitcaseGemCost = JSONExtracting.asInt(j, "SilverBoxGemCost", () => defaults.SilverSuitcaseGemCost);
        settings.GoldSuitcaseGemCost = JSONExtracting.asInt(j, "GoldBoxGemCost", () => defaults.GoldSuitcaseGemCost);
        settings.NormalSuitcaseItemCount = JSONExtracting.asInt(j, "NormalBoxItemCount", () => defaults.NormalSuitcaseItemCount);
        settings.SilverSuitcaseItemCount = JSONExtracting.asInt(j, "SilverBoxItemCount", () => defaults.SilverSuitcaseItemCount);
        settings.GoldSuitcaseItemCount = JSONExtracting.asInt(j, "GoldBoxItemCount", () => defaults.GoldSuitcaseItemCount);
        settings.InstaFixMinimumPrice = JSONExtracting.asInt(j, "InstaFixMinimumPrice", () => defaults.InstaFixMinimumPrice);
        settings.GiftingPopupCooldown = JSONExtracting.asFloat(j, "GiftingPopupCooldown", () => defaults.GiftingPopupCooldown);
        settings.GiftSendCooldown = JSONExtracting.asFloat(j, "GiftSendCooldown", () => defaults.GiftSendCooldown);
        settings.GiftMinCoins = JSONExtracting.asLong(j, "GiftMinCoins", () => defaults.GiftMinCoins);
        settings.GiftMinLove = JSONExtracting.asLong(j, "GiftMinLove", () => defaults.GiftMinLove);
        settings.MinimumLoveInitiallyFromBuilding = JSONExtracting.asBigDouble(j, "MinimumLoveInitiallyFromBuilding", () => defaults.MinimumLoveInitiallyFromBuilding);
        settings.MinimumLoveRelativeFromBuilding = JSONExtracting.asFloat(j, "MinimumLoveRelativeFromBuilding", () => defaults.MinimumLoveRelativeFromBuilding);
        settings.MinimumLoveRelativeFromBuilding = JSONExtracting.asFloat(j, "MinimumLoveRelativeFromBuilding", () => defaults.MinimumLoveRelativeFromBuilding);
        settings.loveNormalizer = JSONExtracting.asFloat(j, "loveNormalizer", () => defaults.loveNormalizer);
        settings.AdditionalBlueprintRequirement = JSONExtracting.asInt(j, "AdditionalBlueprintRequirement", () => defaults.AdditionalBlueprintRequirement);
        settings.AdditionalBlueprintBonus = JSONExtracting.asInt(j, "AdditionalBlueprintBonus", () => defaults.AdditionalBlueprintBonus);
        settings.CloudSyncUrl = JSONExtracting.asString(j, "CloudSyncUrl", () => defaults.CloudSyncUrl);
        settings.FacebookAppId = JSONExtracting.asString(j, "FacebookAppId", () => defaults.FacebookAppId);
		return settings;
	}
	
	
	/// <summary>
	/// A new list is built on each call, so callers can change their copy without touching other
	/// settings instances. Trigger points rise in order from 0.3 to 0.95, which look like fractions
	/// of carnival progress. Keep that order when editing.
	/// </summary>
	public static List<CarnivalBooster> DefaultCarnivalBoosters() {
        return new CarnivalBooster[] {
            new CarnivalBooster { Type = CarnivalBoosterType.Gems, TriggerPoint = 0.3f, Amount = 1 },
            new CarnivalBooster { Type = CarnivalBoosterType.Multiplier, TriggerPoint = 0.5f, Amount = 2 },
            new CarnivalBooster { Type = CarnivalBoosterType.Gems, TriggerPoint = 0.6f, Amount = 1 },
            new CarnivalBooster { Type = CarnivalBoosterType.Multiplier, TriggerPoint = 0.7f, Amount = 3 },
            new CarnivalBooster { Type = CarnivalBoosterType.Gems, TriggerPoint = 0.8f, Amount = 1 },
            new CarnivalBooster { Type = CarnivalBoosterType.Multiplier, TriggerPoint = 0.95f, Amount = 5 },
        }.ToList();
    }
    
    
    /// <summary>
    /// The curve maps a remaining time to a gem price. It is flat at 15 gems for the first minute,
    /// then rises through 50 gems at one hour and 250 at one day, up to 5000 at one year. Keys must
    /// be distinct, or the dictionary initializer throws.
    /// </summary>
    public static PiecewiseLinearFunction DefaultTimeToGems() {
        return new PiecewiseLinearFunction {
            DataPoints = new Dictionary<float, float> {
                { 0, 15 },
                { TimeUtil.MINUTE, 15 },
                { TimeUtil.HOUR * 1, 50 },
                { TimeUtil.DAY * 1, 250 },
                { TimeUtil.DAY * 7, 600 },
                { TimeUtil.MONTH * 1, 2000 },
                { TimeUtil.YEAR * 1, 5000 }
            }
        };
    }

    
}
