/*
 * Plain data holder for one building economy's costs, multipliers, base profit and production
 * time.
 */
using Big;
using Zenject;

public class BuildingEconomy
{
    public int economyID;

    public BigDouble structureCost;
    public BigDouble powerUnlockCost;
    public BigDouble constructInitialCost;
    public BigDouble powerInitialCost;

    public float constructCostMultiplier;
    /// <summary>
    /// Ratio of the geometric series InstaShortageManager sums to price missing power upgrades.
    /// </summary>
    public float powerCostMultiplier;
    public BigDouble baseProfitFromConstruct;
    public long baseProductionTime;
    public float inflationCoefficient;
}
