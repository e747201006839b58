/*
 * Extends RewardGiven with the slerp transform and manager, the same pair that GiftMenuItem passes
 * along in GiftOpened.
 */
using UnityEngine;

public class GiftRewardGiven : RewardGiven
{
    public Transform SlerpTransform;
    public SlerpManager SlerpManager;
}
