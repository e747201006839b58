/*
 * Loads the game's economy tables once and keeps them as public fields for other code to read.
 * Zenject fills the two parser fields, then calls Init, which assigns every table; before that
 * each field is null.
 */
using System.Collections.Generic;
using Big;
using Zenject;

public class Economies {


    [Inject]
    private UpgradeParser upgradeParser;

    [Inject]
    private SuitCaseParser suitCaseParser;

    public Dictionary<int, IEnumerable<MilestoneLevel>> ConstructionMilestones = null;
    public Dictionary<int, IEnumerable<MilestoneLevel>> PowerMilestones = null;

    public List<BuildingEconomy> BuildingEconomies = null;
    public List<BuildingSpot> BuildingSpots = null;
    public List<Building> Buildings = null;
    public List<WeightedObject<Reward>> SuitCaseChances = null;
    public List<BlueprintLevel> BlueprintLevels = null;
    public List<GemBooster> GemBoosters = null;
    public List<PlayerGoalData> PlayerGoals = null;

    /// <summary>
    /// Coin and love upgrades each come from upgradeParser as a single CycledUpgrade, not a list.
    /// </summary>
    public CycledUpgrade CoinUpgrades = null;
    public CycledUpgrade LoveUpgrades = null;
    
    /// <summary>
    /// Must run after injection, since the coin, love, suitcase and blueprint tables come from the
    /// injected parser instances; the other tables use static parsers.
    /// </summary>
    [PostInject]
    private void Init() {
        BuildingEconomies = BuildingEconomyParser.parseEconomies();
        BuildingSpots = BuildingEconomyParser.parseBuildingSpots();
        Buildings = BuildingEconomyParser.parseBuildings();
        ConstructionMilestones = MilestoneParser.parseConstructionMilestones();
        PowerMilestones = MilestoneParser.parsePowerMilestones();
        CoinUpgrades = upgradeParser.parseCoinUpgrades();
        LoveUpgrades = upgradeParser.parseLoveUpgrades();
        SuitCaseChances = suitCaseParser.parseSuitCaseChances();
        BlueprintLevels = suitCaseParser.parseBlueprintLevels();
        GemBoosters = GemBoosterParser.ParseGemBoosters();
        PlayerGoals = PlayerGoalParser.ParseGoals();
    }
}
