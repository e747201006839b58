/*
 * Evaluates a curve given as (x, y) points read from a JSON array, interpolating linearly between
 * neighbouring points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PiecewiseLinearFunction
{
    public Dictionary<float, float> DataPoints;

    /// <summary>
    /// Points are scanned in DataPoints order, so they must be in ascending x. Beyond the last
    /// point, a copy at twice its x keeps the value flat; below the first point, Last throws. E.g.
    /// with points (0,0) and (10,100), x=4 gives 40 and x=15 gives 100.
    /// </summary>
    public float Evaluate(float x)
    {
        var left = DataPoints.Last(dp => dp.Key <= x);
        var right = DataPoints.FirstOr(dp => dp.Key > x,
            () => new KeyValuePair<float, float>(DataPoints.Last().Key * 2, DataPoints.Last().Value));

        return left.Value + (x - left.Key) / (right.Key - left.Key) * (right.Value - left.Value);
    }

    public static PiecewiseLinearFunction FromJSONArray(JSONObject json)
    {
        var DataList = json.list
            .Select(bs => FromJSON(bs))
            .ToList();

        if (DataList.Count() == 0)
            throw new SystemException("No values found");

        var function = new PiecewiseLinearFunction();
        // Duplicate x values make ToDictionary throw.
        function.DataPoints = DataList.ToDictionary(kv => kv.Key, kv => kv.Value);
        return function;
    }

    public static KeyValuePair<float, float> FromJSON(JSONObject json) =>
        new KeyValuePair<float, float>(
            JSONExtracting.asFloat(json, "x", JSONExtracting.toError<float>(json, String.Empty)),
            JSONExtracting.asFloat(json, "y", JSONExtracting.toError<float>(json, String.Empty))
        );
}
