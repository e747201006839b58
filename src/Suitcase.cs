/*
 * Plain data pairing of a building state with a reward, with no behaviour.
 */
using Big;
using UnityEngine;

public class Suitcase
{
    public BuildingState BuildingState;
    public Reward Reward;

    public Suitcase()
    {

    }
}
