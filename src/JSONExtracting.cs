using System;
using System.Collections.Generic;
using System.Globalization;
using Big;

/// <summary>
/// Reads the fields of a JSON object. Each reader takes a fallback that gives the value when the
/// key is missing, null or does not read as the wanted type; toError gives a fallback that
/// throws instead.
/// </summary>
public static class JSONExtracting
{
    public static int asInt(this JSONObject json, string key, Func<int> fallback) =>
        read(json, key, f => int.Parse(text(f), CultureInfo.InvariantCulture), fallback);

    public static long asLong(this JSONObject json, string key, Func<long> fallback) =>
        read(json, key, f => long.Parse(text(f), CultureInfo.InvariantCulture), fallback);

    public static float asFloat(this JSONObject json, string key, Func<float> fallback) =>
        read(json, key, f => float.Parse(text(f), CultureInfo.InvariantCulture), fallback);

    public static bool asBool(this JSONObject json, string key, Func<bool> fallback) =>
        read(json, key, f => f.type == JSONObject.Type.BOOL ? f.b : bool.Parse(text(f)), fallback);

    public static string asString(this JSONObject json, string key, Func<string> fallback) =>
        read(json, key, text, fallback);

    /// <summary>
    /// Saves write big numbers as strings ("1.13E2"); plain JSON numbers are read too.
    /// </summary>
    public static BigDouble asBigDouble(this JSONObject json, string key, Func<BigDouble> fallback) =>
        read(json, key, f => BigDouble.Parse(text(f)), fallback);

    /// <summary>
    /// The field given to parse; an exception from parse also falls back.
    /// </summary>
    public static T asCustom<T>(this JSONObject json, string key, Func<JSONObject, T> parse, Func<T> fallback) =>
        read(json, key, parse, fallback);

    /// <summary>
    /// The field when it has the given type, otherwise a new empty one of that type.
    /// </summary>
    public static JSONObject asJSONObject(this JSONObject json, string key, JSONObject.Type type) =>
        read(json, key, f => f.type == type ? f : throw new FormatException(), () => new JSONObject(type));

    /// <summary>
    /// A fallback that throws a KeyNotFoundException naming the object (and, through the reader,
    /// the key) that was missing or unreadable.
    /// </summary>
    public static Func<T> toError<T>(JSONObject json, string message = "") =>
        () => throw new KeyNotFoundException("missing or unreadable in " + json + message);

    /// <summary>
    /// A string's or a number's text.
    /// </summary>
    static string text(JSONObject f) =>
        f.type == JSONObject.Type.STRING ? f.str : f.type == JSONObject.Type.NUMBER ? f.ToString() : throw new FormatException();

    static T read<T>(JSONObject json, string key, Func<JSONObject, T> parse, Func<T> fallback)
    {
        var field = json[key];
        if (field != null && field.type != JSONObject.Type.NULL)
        {
            try { return parse(field); }
            catch (Exception) { }
        }
        try { return fallback(); }
        catch (KeyNotFoundException e) { throw new KeyNotFoundException("\"" + key + "\" " + e.Message, e); }
    }
}
