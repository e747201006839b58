using I2.Loc;
using System.Collections.Generic;

public class MilestoneLevel {
    public int level;
    public Booster booster;
    /// <summary>
    /// Comes from column 17 and falls back to 0.
    /// </summary>
    public float requirementMultiplier;
}

public class Milestones {
    public int economyId;
    public IEnumerable<MilestoneLevel> levels;
}
