/*
 * Builds per-row ad network weight lists from a tab-separated resource. After the header row is
 * skipped, the next row names the networks by column. Each later row becomes one list of weighted
 * networks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class NetworkWeights
{
    const string FILE = "Ads/networks";

    public static List<WeightedObject<AdNetwork>>[] parseLevels()
    {
        var rows = TSVParser.parser.parseResource(FILE).Skip(1); // skip header

        // Names that are not AdNetwork members become AdNetwork.None instead of failing.
        var networks = rows.First().Select(name => parseAdNetwork(name)).ToArray();
        // With the name row "level, A, B", networks has length 3 and indexes yields 1 and 2,
        // skipping column 0.
        var indexes = Enumerable.Range(1, networks.Length - 1); // 0 is header
        var weightsTable = rows.Skip(1).Select(row => {
            return indexes.Select(
                i => new WeightedObject<AdNetwork>{
                    weight = row.asDouble(i, e => logAndReturn("Error parsing the ad network weight", 0d)),
                    value = networks[i]});
        });

        return weightsTable.Select(weights => weights.ToList()).ToArray();
    }

    static AdNetwork parseAdNetwork(string network)
    {
        try{
            return (AdNetwork)Enum.Parse(typeof(AdNetwork), network);
        }catch(Exception){
            return AdNetwork.None;
        }
    }

    static T logAndReturn<T>(string message, T t)
    {
        // The value itself is passed as the context of the debug message.
        Debuggable.debug(t, message);
        return t;
    }
}
