// Stand-in for JSONObject, the outside JSON library: parses and prints for real; strings and numbers are kept and printed verbatim (no escaping), so longs stay exact.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    /// <summary>The values of an array, or of an object in the order of keys.</summary>
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public bool b;
    /// <summary>A NUMBER's text, as parsed or added.</summary>
    private string number;

    public JSONObject() { }

    public JSONObject(Type t) { type = t; }

    public JSONObject(JSONObject[] objs) : this(Type.ARRAY) { list.AddRange(objs); }

    /// <summary>A new empty object on each read.</summary>
    public static JSONObject obj => new JSONObject(Type.OBJECT);

    public static JSONObject Create(Type t) => new JSONObject(t);

    public static JSONObject CreateStringObject(string s) => new JSONObject(Type.STRING) { str = s };

    /// <summary>Parses JSON text; throws FormatException on text that is not JSON.</summary>
    public static JSONObject Create(string text)
    {
        int at = 0;
        var result = parse(text, ref at);
        skip(text, ref at);
        if (at != text.Length)
            throw new FormatException("JSON: unexpected text at " + at);
        return result;
    }

    public int Count => list.Count;

    public JSONObject this[int index] => list[index];

    /// <summary>The first field with this key, or null.</summary>
    public JSONObject this[string key]
    {
        get
        {
            int index = type == Type.OBJECT ? keys.IndexOf(key) : -1;
            return index < 0 ? null : list[index];
        }
    }

    public void AddField(string name, long value) => AddField(name, new JSONObject(Type.NUMBER) { number = value.ToString(CultureInfo.InvariantCulture) });
    public void AddField(string name, bool value) => AddField(name, new JSONObject(Type.BOOL) { b = value });
    public void AddField(string name, string value) => AddField(name, value == null ? new JSONObject() : CreateStringObject(value));
    // A float keeps its short form: 0.1f is printed as 0.1.
    public void AddField(string name, float value) => AddField(name, new JSONObject(Type.NUMBER) { number = value.ToString("R", CultureInfo.InvariantCulture) });

    /// <summary>Adds a named field; a NULL object becomes an OBJECT.</summary>
    public void AddField(string name, JSONObject value)
    {
        type = Type.OBJECT;
        keys.Add(name);
        list.Add(value);
    }

    /// <summary>Appends an unnamed entry; the object becomes an ARRAY.</summary>
    public void Add(JSONObject value)
    {
        type = Type.ARRAY;
        list.Add(value);
    }

    /// <summary>
    /// Merges right into this: fields of two objects merge key by key, recursively; anything else
    /// is replaced by right's value.
    /// </summary>
    public void Merge(JSONObject right)
    {
        if (type != Type.OBJECT || right.type != Type.OBJECT)
        {
            type = right.type; str = right.str; number = right.number; b = right.b;
            list = right.list.ToList();
            keys = right.keys.ToList();
            return;
        }
        for (int k = 0; k < right.keys.Count; k++)
        {
            int index = keys.IndexOf(right.keys[k]);
            if (index < 0)
                AddField(right.keys[k], right.list[k]);
            else if (list[index].type == Type.OBJECT && right.list[k].type == Type.OBJECT)
                list[index].Merge(right.list[k]);
            else
                list[index] = right.list[k];
        }
    }

    /// <summary>Compact JSON; strings are printed as they are held.</summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        print(sb);
        return sb.ToString();
    }

    private void print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: sb.Append('"').Append(str).Append('"'); break;
            case Type.NUMBER: sb.Append(number); break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.NULL: sb.Append("null"); break;
            default:
                bool isObject = type == Type.OBJECT;
                sb.Append(isObject ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (isObject) sb.Append('"').Append(keys[k]).Append("\":");
                    list[k].print(sb);
                }
                sb.Append(isObject ? '}' : ']');
                break;
        }
    }

    private static void skip(string s, ref int at)
    {
        while (at < s.Length && char.IsWhiteSpace(s[at])) at++;
    }

    private static void expect(string s, ref int at, char c)
    {
        skip(s, ref at);
        if (at >= s.Length || s[at] != c)
            throw new FormatException("JSON: '" + c + "' expected at " + at);
        at++;
    }

    /// <summary>The raw text between the quotes, escapes left as they are.</summary>
    private static string parseString(string s, ref int at)
    {
        expect(s, ref at, '"');
        int start = at;
        while (at < s.Length && s[at] != '"')
            at += s[at] == '\\' ? 2 : 1;
        if (at >= s.Length)
            throw new FormatException("JSON: unterminated string at " + start);
        return s.Substring(start, at++ - start);
    }

    private static JSONObject parse(string s, ref int at)
    {
        skip(s, ref at);
        if (at >= s.Length)
            throw new FormatException("JSON: value expected at " + at);
        char c = s[at];
        if (c == '"')
            return CreateStringObject(parseString(s, ref at));
        if (c == '{' || c == '[')
        {
            var result = new JSONObject(c == '{' ? Type.OBJECT : Type.ARRAY);
            char close = c == '{' ? '}' : ']';
            at++;
            skip(s, ref at);
            if (at < s.Length && s[at] == close) { at++; return result; }
            while (true)
            {
                if (c == '{')
                {
                    result.keys.Add(parseString(s, ref at));
                    expect(s, ref at, ':');
                }
                result.list.Add(parse(s, ref at));
                skip(s, ref at);
                if (at >= s.Length || s[at] != ',')
                    break;
                at++;
            }
            expect(s, ref at, close);
            return result;
        }
        foreach (var word in new[] { "true", "false", "null" })
            if (string.CompareOrdinal(s, at, word, 0, word.Length) == 0)
            {
                at += word.Length;
                return word == "null" ? new JSONObject() : new JSONObject(Type.BOOL) { b = word == "true" };
            }
        int end = at;
        while (end < s.Length && "+-0123456789.eE".IndexOf(s[end]) >= 0) end++;
        string number = s.Substring(at, end - at);
        double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
        at = end;
        return new JSONObject(Type.NUMBER) { number = number };
    }
}
