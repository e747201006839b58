/*
 * Holds an economy id and the sequence of its milestone levels.
 */
using System.Collections.Generic;

public class Milestones {
    public int economyId;
    public IEnumerable<MilestoneLevel> levels;
}
