/*
 * Describes a reward by type and amount, with a filter that decides which buildings it applies to.
 * parseReward reads the type, the amount and an optional filter from text split on a capital X.
 * parseFilters joins filter parts split on a bar with logical AND, and isApplicable combines that
 * filter with a locked-state check and a rarity check.
 */
using System;
using System.Linq;
using Big;
using UnityEngine;
using UniRx;

public class BuildingRewardedSuitcase : RewardGiven
{
    public BuildingState BuildingState;
}

public class Reward
{
    public RewardType Type;
    public float      Amount;

    public static readonly Func<BuildingState, bool> PASS_ALL_FILTER  = bs => true;
    public static readonly Func<BuildingState, bool> PASS_NONE_FILTER = bs => false;
    /// <summary>
    /// Accepts every building by default; parseReward replaces it.
    /// </summary>
    public                 Func<BuildingState, bool> CustomRewardFilter = PASS_ALL_FILTER;
    public static Reward NOT_IMPLEMENTED = new Reward()
    {
        Type   = RewardType.BlueprintCommon,
        Amount = 0
    };

    #region serializing
    public static Reward parseReward(string raw)
    {
        var r     = raw.Split("X".ToCharArray());
        var type  = r.asEnum<RewardType>      (0, r.toError<RewardType>());
        var amo   = r.asFloat                 (1, r.toError<float>());
        // With a third part, the filter text is parsed, and the fallback for a failing parse is
        // PASS_NONE_FILTER, so the reward matches no building; addToGemsX50 has no third part and
        // keeps PASS_ALL_FILTER.
        var rFil  = r.nonEmpty                (2)
                 ? r.asCustom<Func<BuildingState, bool>>(2, filter => parseFilters(filter), e => PASS_NONE_FILTER)
                 : PASS_ALL_FILTER;

        return new Reward {Type = type, Amount = amo, CustomRewardFilter = rFil};
    }

    public bool isApplicable(BuildingState state)
    {
        // Level 0 counts as locked, and the reward applies only when that matches whether it is
        // meant for locked buildings.
        var forLocked          = (state.Level.Value == 0) == this.isForLocked();
        var rarityIsSameLevel  = state.Building.Rarity == this.rarity();
        var satisfiesConditions = CustomRewardFilter(state);

        return forLocked && rarityIsSameLevel && satisfiesConditions;
    }

    /// <summary>
    /// Starts from PASS_ALL_FILTER and ANDs in each part; an empty part parses to pass-all.
    /// </summary>
    public static Func<BuildingState, bool> parseFilters(string raw) => raw.Split("|".ToCharArray())
                                                                           .Select(parseFilter)
                                                                           .Aggregate(PASS_ALL_FILTER, (a, f) => bs => a(bs) && f(bs));

    public static Func<BuildingState, bool> parseFilter(string raw)
    {
        if (raw.StartsWith("building="))
        {
            // The id is the text between the first and second equals sign.
            var id = raw.Split("=".ToCharArray())[1];
            return bs => bs.Building.id == id;
        }
        else if(raw.StartsWith("level"))
        {
            // The one character after level is the operator and the rest is the number, so level>2
            // compares greater-than against 2.
            var op     = toComparator(raw.Substring("level".Length, 1));
            var target = int.Parse(raw.Substring("level".Length + 1));
            return bs => op(bs.Level.Value, target);
        }

        // Parts that are not recognized accept every building.
        return PASS_ALL_FILTER;
    }

    public static Func<int, int, bool> toComparator(string op)
    {
        if (op == "<") return (a, b) =>   a < b;
        if (op == ">") return (a, b) =>   a > b;
        if (op == "=") return (a, b) =>   a == b;
        // Any other operator accepts every pair.
        return                  (a, b) => true;
    }
    #endregion
}
