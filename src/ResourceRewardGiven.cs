/*
 * Declares a RewardGiven subtype with no members of its own.
 */
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using Zenject;

public class ResourceRewardGiven : RewardGiven
{
}
