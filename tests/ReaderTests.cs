/*
 * Checks the JSON and TSV reading extensions. Each reader takes a key or a column plus a fallback,
 * returns the parsed value when it reads, and otherwise calls the fallback. The fallback either
 * supplies a default or, when built by toError, throws with the key, or the cell and the row, in
 * its message.
 */
using System;
using System.Collections.Generic;
using Big;
using Xunit;

public class ReaderTests
{
    [Fact]
    public void SaveDocumentReadsBackWithFallbacksAndErrors()
    {
        // Written as the savers write, printed, then parsed as a load does.
        var lot = new JSONObject();
        lot.AddField("BlockSpot", 3);
        var saved = new JSONObject(JSONObject.Type.OBJECT);
        // 1.13e2000 is beyond the range of double, so it is written as a BigDouble string.
        saved.AddField("Money", BigDouble.create(1.13, 2000).ToString());
        // 637400000000000001 needs more bits than a double's 53-bit mantissa, so reading it
        // through double would lose the last digit.
        saved.AddField("Started", 637400000000000001L);
        saved.AddField("Experience", 0.1f);
        saved.AddField("SoundsOn", true);
        // A string where a number is expected, read back below as unreadable.
        saved.AddField("Gems", "many");
        saved.AddField("Language", (string)null);
        saved.AddField("CityState", new JSONObject(new[] { lot }));
        var json = JSONObject.Create(saved.ToString());

        Assert.Equal(BigDouble.create(1.13, 2000), json.asBigDouble("Money", () => 0));
        Assert.Equal(637400000000000001L, json.asLong("Started", () => -1));
        Assert.Equal(0.1f, json.asFloat("Experience", () => 0));
        Assert.True(JSONExtracting.asBool(json, "SoundsOn", () => false));
        Assert.Equal(3, json.asCustom("CityState", f => f[0].asInt("BlockSpot", () => -1), () => -2));
        Assert.Equal(1, json.asJSONObject("CityState", JSONObject.Type.ARRAY).Count);

        // Missing, null, unreadable and a wrong type all fall back.
        Assert.Equal((BigDouble)7, json.asBigDouble("Love", () => 7));
        Assert.Equal("none", json.asString("Language", () => "none"));
        Assert.Equal(-1, json.asInt("Gems", () => -1));
        // Money holds a string, so asking for an object gives an empty OBJECT instead of failing.
        var missing = json.asJSONObject("Money", JSONObject.Type.OBJECT);
        Assert.Equal((JSONObject.Type.OBJECT, 0), (missing.type, missing.Count));

        // toError builds a fallback that throws KeyNotFoundException naming the missing key.
        var e = Assert.Throws<KeyNotFoundException>(() => json.asInt("PrestigesDone", JSONExtracting.toError<int>(json)));
        Assert.Contains("PrestigesDone", e.Message);
    }

    [Fact]
    public void TsvRowReadsWithFallbacksAndErrors()
    {
        // Column 5 is empty, column 6 does not parse as a number, and there is no column 8.
        string[] row = { "3", "1.5e20", "2.5", "Friday", "profitX2", "", "abc", "637400000000000001" };

        Assert.Equal(3, row.asInt(0, row.toError<int>()));
        Assert.Equal(BigDouble.create(1.5, 20), TSVExtracting.asBigDouble(row, 1, TSVExtracting.toError<BigDouble>(row)));
        Assert.Equal(DayOfWeek.Friday, row.asEnum<DayOfWeek>(3, row.toError<DayOfWeek>()));
        // asCustom hands the cell to the lambda: "profitX2".Split('X')[1] is "2".
        Assert.Equal("2", row.asCustom(4, s => s.Split('X')[1], row.toError<string>()));
        Assert.Equal(637400000000000001L, row.asLong(7, row.toError<long>()));
        Assert.True(row.nonEmpty(4));
        Assert.False(row.nonEmpty(5) || row.nonEmpty(8));

        // A missing column and a cell that does not parse fall back, and the fallback is told why.
        Exception reason = null;
        // A column past the row's end reaches the fallback as an IndexOutOfRangeException.
        Assert.Equal(0, row.asInt(8, x => { reason = x; return 0; }));
        Assert.IsType<IndexOutOfRangeException>(reason);
        Assert.Equal(1f, row.asFloat(6, _ => 1));

        // toError's FormatException quotes the column index, the bad cell and the whole row.
        var e = Assert.Throws<FormatException>(() => row.asInt(6, TSVExtracting.toError<int>(row)));
        Assert.Contains("column 6 \"abc\"", e.Message);
        Assert.Contains("profitX2", e.Message);
    }
}
