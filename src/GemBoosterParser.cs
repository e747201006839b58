/*
 * Loads the "gem_boosters" table resource and turns each data row into a GemBooster, reading six
 * columns by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class GemBoosterParser {

	/// <summary>
	/// Columns 1 to 5 use the toError handler on failure, but the Reward column falls back to
	/// Reward.NOT_IMPLEMENTED instead.
	/// </summary>
	static Func<string[], GemBooster> parseGemBooster = line => new GemBooster {
		Reward = TSVExtracting.asCustom(line, 0, s => Reward.parseReward(s), _ => Reward.NOT_IMPLEMENTED),
		Temp = TSVExtracting.asString(line, 1, TSVExtracting.toError<string>(line)),
		Price = TSVExtracting.asLong(line, 2, TSVExtracting.toError<long>(line)),
		TitleText = TSVExtracting.asString(line, 3, TSVExtracting.toError<string>(line)),
		DescText = TSVExtracting.asString(line, 4, TSVExtracting.toError<string>(line)),
		ThankYouText = TSVExtracting.asString(line, 5, TSVExtracting.toError<string>(line))
	};

	public static List<GemBooster> ParseGemBoosters() {
		// Skip(1) drops the header row, so only data rows are mapped.
		var lines = TSVParser.parser.parseResource("gem_boosters").Skip(1);
		return lines.Select(parseGemBooster).ToList();
		
	}
}
