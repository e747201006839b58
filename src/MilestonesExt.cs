/*
 * LINQ helpers for milestone sequences. They filter by booster type and find the milestones at or
 * around a current level; owned depends on the sequence being in ascending level order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class MilestonesExt
{
  public static IEnumerable<MilestoneLevel> ofType(this IEnumerable<MilestoneLevel> levels, BoosterType type)
  {
    return levels.Where(l => l.booster.Type == type);
  }

  public static IEnumerable<MilestoneLevel> owned(this IEnumerable<MilestoneLevel> levels, long currentLevel)
  {
    // TakeWhile stops at the first milestone above currentLevel. For example, levels 10, 25 and 50
    // with a current level of 30 give 10 and 25.
    return levels.TakeWhile(l => l.level <= currentLevel);
  }

  public static MilestoneLevel next(this IEnumerable<MilestoneLevel> levels, long currentLevel)
  {
    // Returns null when no milestone lies above currentLevel.
    return levels.FirstOrDefault(l => l.level > currentLevel);
  }

  public static MilestoneLevel previous(this IEnumerable<MilestoneLevel> levels, long currentLevel)
  {
    // Returns null when no milestone is at or below currentLevel.
    return levels.LastOrDefault(l => l.level <= currentLevel);
  }
}
