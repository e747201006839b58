using System;
using System.Globalization;
using Big;

/// <summary>
/// Reads the cells of a TSV row. Each reader takes a fallback that gives the value when the
/// column is missing or its cell does not parse; it is handed the reason. toError gives a
/// fallback that throws instead.
/// </summary>
public static class TSVExtracting
{
    public static int asInt(this string[] row, int column, Func<Exception, int> fallback) =>
        read(row, column, s => int.Parse(s, CultureInfo.InvariantCulture), fallback);

    public static long asLong(this string[] row, int column, Func<Exception, long> fallback) =>
        read(row, column, s => long.Parse(s, CultureInfo.InvariantCulture), fallback);

    public static float asFloat(this string[] row, int column, Func<Exception, float> fallback) =>
        read(row, column, s => float.Parse(s, CultureInfo.InvariantCulture), fallback);

    public static double asDouble(this string[] row, int column, Func<Exception, double> fallback) =>
        read(row, column, s => double.Parse(s, CultureInfo.InvariantCulture), fallback);

    public static string asString(this string[] row, int column, Func<Exception, string> fallback) =>
        read(row, column, s => s, fallback);

    public static BigDouble asBigDouble(this string[] row, int column, Func<Exception, BigDouble> fallback) =>
        read(row, column, BigDouble.Parse, fallback);

    /// <summary>
    /// The member of T with the cell's name (case-sensitive).
    /// </summary>
    public static T asEnum<T>(this string[] row, int column, Func<Exception, T> fallback) where T : struct =>
        read(row, column, s => (T)Enum.Parse(typeof(T), s), fallback);

    /// <summary>
    /// The cell given to parse; an exception from parse also falls back.
    /// </summary>
    public static T asCustom<T>(this string[] row, int column, Func<string, T> parse, Func<Exception, T> fallback) =>
        read(row, column, parse, fallback);

    /// <summary>
    /// The column is there and its cell is not blank.
    /// </summary>
    public static bool nonEmpty(this string[] row, int column) => column < row.Length && row[column].Trim() != string.Empty;

    /// <summary>
    /// A fallback that throws a FormatException naming the row and the column that was missing or
    /// did not parse.
    /// </summary>
    public static Func<Exception, T> toError<T>(this string[] row) =>
        e => throw new FormatException("Cannot read row \"" + string.Join("\t", row) + "\": " + e.Message, e);

    static T read<T>(string[] row, int column, Func<string, T> parse, Func<Exception, T> fallback)
    {
        if (column >= row.Length)
            return fallback(new IndexOutOfRangeException("column " + column + " is missing"));
        try { return parse(row[column]); }
        catch (Exception e) { return fallback(new FormatException("column " + column + " \"" + row[column] + "\" does not parse: " + e.Message, e)); }
    }
}
