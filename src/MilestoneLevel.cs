/// <summary>
/// A milestone: the level that reaches it, its booster and a requirement multiplier.
/// </summary>
public class MilestoneLevel
{
  public Booster booster;
  public long level;
  public float requirementMultiplier;

  public static readonly MilestoneLevel ZERO_LEVEL = new MilestoneLevel { level = 0, requirementMultiplier = 0f };
}
