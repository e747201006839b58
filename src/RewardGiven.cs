/*
 * Records a granted reward with its counts before and after, plus helpers that round the amount
 * and sort reward types into overlapping groups: multiplyCoins and multiplyLove are both resource
 * and multiply rewards, and multiplyGlobal is both a booster and a multiply reward.
 */
using System;
using Big;
using UnityEngine;

public abstract class RewardGiven
{
    public BigDouble Before;
    public BigDouble After;
    public Reward    Reward;
}

public static class RewardExt
{
    /// <summary>
    /// Mathf.RoundToInt rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public static int Amount(this Reward reward) => Mathf.RoundToInt(reward.Amount);

    public static bool isResourceReward(this Reward reward)
    {
        switch (reward.Type)
        {
        case RewardType.addToGems:
        case RewardType.multiplyLove:
        case RewardType.multiplyCoins:
        case RewardType.addToExp:
        case RewardType.addToSuitcases:
            return true;
        default:
            return false;
        }
    }

    public static bool isBoosterReward(this Reward reward)
    {
        switch (reward.Type)
        {
        case RewardType.addToHours:
        case RewardType.addToDays:
        case RewardType.multiplyGlobal:
            return true;
        default:
            return false;
        }
    }

    public static bool isMultiplyReward(this Reward reward)
    {
        switch (reward.Type)
        {
        case RewardType.multiplyCoins:
        case RewardType.multiplyLove:
        case RewardType.multiplyGlobal:
            return true;
        default:
            return false;
        }
    }
}
