/*
 * Builds the building economy, building spot and building tables from three tab-separated
 * resources. Each parse method reads one resource, skips its first row as the header, and turns
 * every remaining row into one object by reading fixed column positions. Nothing is cached, so
 * each call parses its resource again.
 */
using System.Collections.Generic;
using System.Linq;

public class BuildingEconomyParser
{
    public static List<BuildingEconomy> parseEconomies()
    {

		// Economy rows use columns 0 to 9 in a fixed order, so a reordered sheet would fill the
		// wrong fields without any error. Each read is given a toError value built from the same
		// row, to use if that cell cannot be read.
		var data = TSVParser.parser.parseResource("structure_economies").Skip(1);

		return data.Select(line => new BuildingEconomy()
		{

			economyID = TSVExtracting.asInt(line, 0, TSVExtracting.toError<int>(line)),
			structureCost = TSVExtracting.asBigDouble(line, 1, TSVExtracting.toError<Big.BigDouble>(line)),
			powerUnlockCost = TSVExtracting.asBigDouble(line, 2, TSVExtracting.toError<Big.BigDouble>(line)),
			constructInitialCost = TSVExtracting.asBigDouble(line, 3, TSVExtracting.toError<Big.BigDouble>(line)),
			powerInitialCost = TSVExtracting.asBigDouble(line, 4, TSVExtracting.toError<Big.BigDouble>(line)),
			constructCostMultiplier = TSVExtracting.asFloat(line, 5, TSVExtracting.toError<float>(line)),
			powerCostMultiplier = TSVExtracting.asFloat(line, 6, TSVExtracting.toError<float>(line)),
			baseProfitFromConstruct = TSVExtracting.asBigDouble(line, 7, TSVExtracting.toError<Big.BigDouble>(line)),
			baseProductionTime = TSVExtracting.asLong(line, 8, TSVExtracting.toError<long>(line)),
			inflationCoefficient = TSVExtracting.asFloat(line, 9, TSVExtracting.toError<float>(line)),
		}).ToList();
    }
    
	public static List<BuildingSpot> parseBuildingSpots()
	{
		var data = TSVParser.parser.parseResource("structure_mapping").Skip(1);

		// Column 1 is converted with Building.toBuildingCategory, the same converter
		// parseBuildings uses, so spots and buildings share one category vocabulary.
		var spots = data.Select(line =>  new BuildingSpot() {

                                         id = TSVExtracting.asInt(line, 0, TSVExtracting.toError<int>(line)),
                                         category = TSVExtracting.asCustom(line, 1, Building.toBuildingCategory, TSVExtracting.toError<BuildingCategory>(line)),
                                         defaultBuilding = TSVExtracting.asString(line, 2, TSVExtracting.toError<string>(line))});

		return spots.ToList();
	}

    public static List<Building> parseBuildings()
    {
		// economyID in column 1 links each building to a row from parseEconomies by its economyID;
		// nothing here checks that such a row exists.
		var data = TSVParser.parser.parseResource("structure_list").Skip(1);

		var buildings = data.Select(line => new Building() {

                id = TSVExtracting.asString(line, 0, TSVExtracting.toError<string>(line)),
			    economyID = TSVExtracting.asInt(line, 1, TSVExtracting.toError<int>(line)),
                category = TSVExtracting.asCustom(line, 2, Building.toBuildingCategory, TSVExtracting.toError<BuildingCategory>(line)),
			    Rarity = TSVExtracting.asEnum<BuildingRarity>(line, 3, TSVExtracting.toError<BuildingRarity>(line)) });

		return buildings.ToList();
    }
}
