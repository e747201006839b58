/*
 * Once injection completes, keeps three UI text fields in step with the player's love amount and
 * love boost values. AddTo ties each subscription's lifetime to this component.
 */
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LoveInfoManager : MonoBehaviour
{

    [Inject] private PlayerData playerData;
    [Inject] private PlayerUpgrades upgrades;

    public Text CurrentLoveAmount;
    public Text TotalBoostPercentage;
    public Text BoostPerLovePoint;
  
    [PostInject]
    private void Init()
    {
        playerData.Love
            .Select(l => Big.BigString.ToString(l, 2))
            .SubscribeToText(CurrentLoveAmount)
            .AddTo(this);

        upgrades.CurrentLovePercentage
            .Select(b => b + "%")
            .SubscribeToText(BoostPerLovePoint)
            .AddTo(this);

        // Shows the multiplier as a percentage bonus: a multiplier of 1.25 becomes 25 before
        // formatting.
        upgrades.CurrentLoveMultiplier
            .Select(m => (m - 1) * 100)
            .Select(l => Big.BigString.ToString(l, 2) + "%")
            .SubscribeToText(TotalBoostPercentage)
            .AddTo(this);
    }
}
