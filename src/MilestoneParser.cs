/*
 * Builds per-level milestone tables from a TSV resource: each data row adds boosters to up to
 * sixteen level lists, which are then keyed 1 to 16 in a dictionary.
 */
using System.Collections.Generic;
using System.Linq;

public class MilestoneParser {
    public static Dictionary<int, IEnumerable<MilestoneLevel>> parseConstructionMilestones() {
        return parse("construction_milestones");
    }
    
    public static Dictionary<int, IEnumerable<MilestoneLevel>> parsePowerMilestones() {
        return parse("power_milestones");
    }
    
    public static Dictionary<int, IEnumerable<MilestoneLevel>> parse(string res) {
        var rows = TSVParser.parser.parseResource(res);
        var levels = Enumerable.Range(1, 16).ToArray();
        var milestonesArray = levels.Select(_ => new List<MilestoneLevel>()).ToArray();

        // Skips the header row and any row with 16 or fewer columns; column 0 gives the level,
        // columns 1 to 16 the boosters, column 17 an optional multiplier defaulting to 0.
        rows.Skip(1).Where(r => r.Length > milestonesArray.Length).ToList().ForEach(row => {
            int lvl = row.asInt(0, TSVExtracting.toError<int>(row));
            var requirementMultiplier = row.asFloat(17, _ => 0f);
            for (int i = 0; i < milestonesArray.Length; i++) {
                var r = row.asString(i + 1, _ => string.Empty);
                // Blank cells add nothing, so a level's list can end up empty.
                if (r.Trim() != string.Empty) {
                    var ms = milestonesArray[i];
                    ms.Add(new MilestoneLevel {level=lvl, booster=Booster.parseBooster(r), requirementMultiplier=requirementMultiplier});
                }
            }
        });

        var dict = new Dictionary<int, IEnumerable<MilestoneLevel>>();

        for (int i = 0; i < levels.Length; i++) {
            dict.Add(levels[i], milestonesArray[i]);
        }
        
        return dict;
    }
}
