/*
 * Shows this object only while money is at least five times the current construction price of the
 * economy runner at m_spotIndex.
 */
using UnityEngine;
using UniRx;
using Zenject;
using Big;

public class ShowHideOnConstructionUpgradeAvailable : MonoBehaviour {

    [Inject] private PlayerData m_playerData;
    [Inject] private Economies m_economies;
    [Inject] private TutorialRunner m_tutorialRunner;
    [Inject] private GameService m_gameService;

    [SerializeField] int m_spotIndex;

    // Use this for initialization
    [PostInject]
    protected void Init () {
        var factor = new BigDouble(5.0);
        var erunner = m_gameService.EconomyRunners[m_spotIndex];


        // With a price of 200, money must be 1000 or more; DistinctUntilChanged toggles the object
        // only when that result flips.
        m_playerData.Money.CombineLatest(erunner.CurrentConstructionPrice, (money, price) => (money >= (price * factor)))
            .DistinctUntilChanged().SubscribeToActive(gameObject).AddTo(this);
    }
}
