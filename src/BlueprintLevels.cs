/*
 * Maps a blueprint count to its level row. Inside the configured table it looks rows up; past the
 * last row it builds rows on the fly, each AdditionalBlueprintRequirement more blueprints adding
 * one structure level and AdditionalBlueprintBonus profit.
 */
using System.Linq;
using UniRx;
using Zenject;

public class BlueprintLevels
{
    [Inject] private Economies economies;
    [Inject] private GameSettings gameSettings;

    private BlueprintLevel last;
    private static readonly BlueprintLevel ZERO_LEVEL = new BlueprintLevel();

    /// <summary>
    /// Caches the table's last row after injection; CurrentLevel and NextLevel depend on it, and an
    /// empty table makes Last throw.
    /// </summary>
    [PostInject]
    void Init() => last = economies.BlueprintLevels.Last();

    /// <summary>
    /// Takes the last row whose requirement is at most the count, or an all-zero row if there is
    /// none; with a last requirement of 100 and a step of 50, a count of 180 gives one extra level
    /// at requirement 150.
    /// </summary>
    public BlueprintLevel CurrentLevel(int blueprintAmount)
    {
        return blueprintAmount <= last.BlueprintRequirement
            ? economies.BlueprintLevels
                       .LastOr(bl => bl.BlueprintRequirement <= blueprintAmount, () => ZERO_LEVEL)
            : outOfRangeLevel(outOfRangeCurrentLevel(blueprintAmount));
    }

    /// <summary>
    /// Below the last requirement this is the first row needing more, or the last row if none does;
    /// at 180 in the example above it is two extra levels, at requirement 200.
    /// </summary>
    public BlueprintLevel NextLevel(int blueprintAmount)
    {
        // From the last requirement on, the next level is extrapolated like the current one.
        return blueprintAmount < last.BlueprintRequirement
            ? economies.BlueprintLevels
                       .FirstOr(bl => bl.BlueprintRequirement > blueprintAmount, () => economies.BlueprintLevels.Last())
            : outOfRangeLevel(1 + outOfRangeCurrentLevel(blueprintAmount));
    }

    /// <summary>
    /// Integer division rounds partial steps down, and the step setting must be nonzero once counts
    /// pass the table.
    /// </summary>
    private int outOfRangeCurrentLevel(int blueprintAmount) => (blueprintAmount - last.BlueprintRequirement) / gameSettings.AdditionalBlueprintRequirement;

    private BlueprintLevel outOfRangeLevel(int moreLevels) => new BlueprintLevel
    {
        StructureLevel       = last.StructureLevel                                               + moreLevels,
        BlueprintRequirement = last.BlueprintRequirement                                         + moreLevels * gameSettings.AdditionalBlueprintRequirement,
        ProfitMultiplier     = last.ProfitMultiplier + moreLevels * gameSettings.AdditionalBlueprintBonus,
    };
}
