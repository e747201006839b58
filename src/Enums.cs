/// <summary>
/// The game's enums. Names that data or UI strings spell go through Enum.Parse, which is
/// case-sensitive, so each member is spelled as the data writes it.
/// </summary>
public enum Menu
{
	// Closed is another name for None: the planting toggles close their menu with it.
	None, Closed = None, Construct, Power, StructureSelect, ReplaceStructures, EmptySequencePopup, TaxBreaks, Carnival,
	CarnivalEvent, CarnivalSuccessfull, FacebookConnect, Population, MailboxPopup, CloudSyncPopup, NotEnoughGems,
	SuitcaseOpening, SuitcaseInfo, WelcomeBackPopup, ReviewPopup, BlockingPopUp, AdFailedPopup, AdSkippedPopup,
	AndroidQuitPopup, CrossPromo, TownUpgrades, BriefcasePopup
}

/// <summary>
/// Reward strings start with one of these names, e.g. "addToGemsX5" or "FirstBlueprintRareX1".
/// </summary>
public enum RewardType
{
	addToGems, multiplyCoins, multiplyLove, addToExp, addToSuitcases, addToHours, addToDays, multiplyGlobal,
	BlueprintCommon, BlueprintRare, BlueprintLegendary, FirstBlueprintCommon, FirstBlueprintRare, FirstBlueprintLegendary
}

/// <summary>
/// boostIncome is another name for profit: construction milestones raise profit
/// (LotEconomyRunner) and are announced as income boosts (PlantingManager), so either spelling
/// works in the data. profit is declared first, so ToString gives "profit".
/// </summary>
public enum BoosterType
{
	profit, cutTime, love, boostIncome = profit
}

public enum CarnivalBoosterType { Gems, Multiplier }

/// <summary>
/// Only TownHall has a name. The data writes every other category as a number (1, 2, …), which
/// Enum.Parse takes as a value and ToString gives back, so category 2 finds its prefabs under
/// "Structures/Category2/…".
/// </summary>
public enum BuildingCategory { TownHall }

public enum BuildingRarity { Common, Rare, Legendary }

public enum IncomeType { ADS, DEBUG, GAMEPLAY, GIFT, IAP, SUITCASE, TUTORIAL, UPGRADE }

public enum PlayerXpSource
{
	AdWatched, CoinUpgrade, ConstructMilestone, Custom, GemBooster, LoveUpgrade, PowerMilestone, ProfitsCollected,
	StructureReplaced, SuitcaseOpened, SuitcasePurchaseCoins, SuitcasePurchaseGems
}

public enum PlayerGoalTaskType
{
	Build, BestConstructionMilestone, BestPowerMilestone, PowerUnlocks, Profits, Taxbreaks, Carnival, CoinUpgrade,
	LoveUpgrade, ReplaceBuilding, ShortageCleared, SuitcaseOpen, Facebook, Never
}

public enum AchievementType { constructionPlanted, powerPlanted, unlockBlock, playerLevel, cityEarnings }

public enum AdPlacement { none, carnival, taxbreak, dailydouble }

public enum AdNetwork { None, UnityAds, AdColony, AppLovin, ChartBoost }

public enum SuitcaseSource { Ads, Collects, Prestiges }

public enum FlyType { WorldToHud, HudToHud }

public enum ButtonHoldType { Down, Hold, Up }

public enum GiftOpenType { OpenOne, OpenAll }

public enum GiftSenderType { FBFriend, Dev }

public enum GiftSendType { SendToOne, SendToAll, ReciprocatedFromOpenOne, ReciprocatedFromOpenAll }

public enum SyncSource { LOCAL, CLOUD }

public enum AutoSyncResult { AUTOSYNCED_FROM_CLOUD, LOCAL_PROGRESS_CONFLICT, SAVE_ERROR, WONT_UPDATE }

public enum TutorialSetActiveOp { Equals, GreaterOrEq, Greater }
