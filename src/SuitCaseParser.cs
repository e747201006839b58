/*
 * Reads two TSV resources into game tables: weighted reward chances for suitcases and blueprint
 * level requirements with profit multipliers. Both methods skip the first two lines of their
 * resource and map the remaining rows column by column.
 */
using System.Collections.Generic;
using System.Linq;

public class SuitCaseParser
{
	public List<WeightedObject<Reward>> parseSuitCaseChances()
	{
		// The first two lines of the resource are skipped, so data rows start on the third line.
		var lines = TSVParser.parser
				.parseResource ( "suitcase_item_chances" )
				.Skip ( 2 );

		// Rows whose reward text doesn't parse become NOT_IMPLEMENTED and are dropped by the Where
		// filter, so they never enter the weighted list.
		return lines
			.Select(line => new WeightedObject<Reward>
			{
				value = line.asCustom(0, s => Reward.parseReward(s), _ => Reward.NOT_IMPLEMENTED),
				weight = line.asDouble (1, line.toError<double> ()) 
			})
			.Where ( wo => wo.value != Reward.NOT_IMPLEMENTED )
			.ToList ();
	}

    public List<BlueprintLevel> parseBlueprintLevels()
    {
        var lines = TSVParser.parser
                             .parseResource("suitcase_blueprint_levels")
                             .Skip(2);

        // Columns in order are structure level, blueprint requirement and profit multiplier.
        return lines
            .Select(line => new BlueprintLevel
            {
                StructureLevel = line.asInt(0, line.toError<int>()),
                BlueprintRequirement = line.asInt(1, line.toError<int>()),
                ProfitMultiplier = line.asFloat(2, line.toError<float>()),
            })
            .ToList();
    }
}
