/*
 * Plain data pairing of a reward with a building, with no logic.
 */
using UnityEngine;

public class BlueprintReward
{
    public Reward Reward;
    public Building Building;

    public BlueprintReward()
    {

    }
}
