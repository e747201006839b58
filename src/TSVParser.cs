/*
 * Splits tab-separated text into rows of trimmed fields, with a newline ending each row and a tab
 * ending each field. A field that starts with a double quote runs to the next quote, so it may
 * contain tabs or newlines. parseResource loads the text through a StringCache under "Config/".
 * For example, a, tab, "b<tab>c", newline, d parses as two rows: [a, b<tab>c] and [d].
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

/// <summary>
/// Simple TSV reader.
/// Supports empty fields and quoted strings with \t in them.
/// Also allows for additional whitespace around words.
/// </summary>
public class TSVParser
{
    /// <summary>
    /// Shared instance used by test; parse keeps no state between calls.
    /// </summary>
    public static TSVParser parser = new TSVParser();
    private StringCache configCache = new StringCache();

    public IEnumerable<string[]> parse(string input)
    {
        var finalResult = new List<string[]>();
        var inputLength = input.Length;
        var currentResult = new List<string>();

        for (var i = 0; i < inputLength; ++i)
        {
            var isQuote = input[i] == '\"';
            if (isQuote) { i++; }

            // After an opening quote the field ends only at the next quote; an unclosed quote runs
            // to the end of the input.
            var end = isQuote ? wordEnd(input, i, '\"') : wordEnd(input, i, '\t', '\n');
            currentResult.Add(input.Substring(i, end - i));
            // Steps past the closing quote so the row check looks at the separator after it.
            if (isQuote) { end++; }
            if (isRowEnd(input, end))
            {
                // Trim also strips a trailing carriage return, so lines ending in CRLF parse like
                // LF lines.
                finalResult.Add(currentResult.Select(v => v.Trim()).ToArray());
                currentResult = new List<string>();
            }
            // Landing on the separator, the loop's ++i then starts the next field after it. Two
            // adjacent tabs therefore yield an empty field.
            i = end;
        }

        // A last row without a trailing newline is added here; a trailing newline adds no empty
        // row.
        if (currentResult.Count() > 0) { finalResult.Add(currentResult.Select(v => v.Trim()).ToArray()); }
        return finalResult;
    }

    int wordEnd(string input, int start, char stop)
    {
        var inputLength = input.Length;
        for (var i = start; i < inputLength; ++i)
        {
            if (input[i] == stop) { return i; }
        }
        return inputLength;
    }

    int wordEnd(string input, int start, char stop1, char stop2)
    {
        var inputLength = input.Length;
        for (var i = start; i < inputLength; ++i)
        {
            var currentChar = input[i];
            if (currentChar == stop1 || currentChar == stop2) { return i; }
        }
        return inputLength;
    }

    bool isRowEnd(string input, int inx)
    {
        // Reaching the end of the input also counts as the end of a row.
        return inx >= input.Length || input[inx] == '\n';
    }

    string loadResource(string name)
    {
        return configCache.Get("Config/" + name);
    }

    public IEnumerable<string[]> parseResource(string name)
    {
        return parse(loadResource(name));
    }

    public static void test()
    {
        // Skips the first row before logging the rest.
        var result = parser.parseResource("ingredients").Skip(1);
        foreach (var r in result)
        {
            Debug.Log("tsv row: " + r);
        }
    }
}
