/*
 * Specializes the planting manager for construction by taking price, level and milestones from the
 * economy runner, and lifetime upgrades from the player.
 */
using UnityEngine;

public class ConstructManager : PlantingManager
{
  protected override void bindPriceAndLevel()
  {
    Price = economyRunner.CurrentConstructionPrice;
    Level = myState.ConstructionLevel;
    Milestones = economyRunner.ConstructionMilestones;
    AquiredMilestones = economyRunner.AquiredConstructionMilestones;
    LifetimeUpgrade = player.LifetimeInvestments;
  }
}
