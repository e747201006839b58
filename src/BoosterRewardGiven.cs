/*
 * A RewardGiven subtype adding nothing beyond the base constructor.
 */
using UnityEngine; 
using Zenject;

public class BoosterRewardGiven : RewardGiven
{
    public BoosterRewardGiven() : base() { }
}
