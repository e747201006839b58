using System;
using UnityEngine;
using UniRx;
using Zenject;
using Big;

/// <summary>
/// Hint shown while money covers the power price times the factor.
/// </summary>
public class ShowHideOnPowerUpgradeAvailable : MonoBehaviour {

    [Inject] private PlayerData m_playerData;
    [Inject] private Economies m_economies;
    [Inject] private TutorialRunner m_tutorialRunner;
    [Inject] private GameService m_gameService;

    [SerializeField] int m_spotIndex;
    [SerializeField] float m_factor = 1;

    [PostInject]
    protected void Init()
    {
        var factor = new BigDouble(m_factor);
        var erunner = m_gameService.EconomyRunners[m_spotIndex];

        // Below power level 1 the unlock price applies; after that it is the upgrade price.
        // Switch drops the old price stream after a level change.
        IObservable<BigDouble> myPrice =
            erunner.myState.PowerLevel.Select(level =>
            {
                if (erunner.myState.PowerLevel.Value < 1)
                    return erunner.PowerUnlockPrice.AsObservable();
                else
                    return erunner.CurrentPowerPrice.AsObservable();
        }).Switch();

        // With a factor of 2 and a price of 50 the hint shows from 100 money.
        m_playerData.Money.CombineLatest(myPrice, (money, price) => (money >= (price * factor)))
            .DistinctUntilChanged().SubscribeToActive(gameObject).AddTo(this);
	}
}
