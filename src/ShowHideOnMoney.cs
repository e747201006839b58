/*
 * Keeps this object active only while money is at least m_greatOrEqualTo.
 */
using UnityEngine;
using UniRx;
using Zenject;
using Big;

public class ShowHideOnMoney : MonoBehaviour {

    [Inject] private PlayerData m_playerData;

    [SerializeField] int m_greatOrEqualTo;

    // Use this for initialization
    [PostInject]
    protected void Init () {

        var amount = new BigDouble(m_greatOrEqualTo);

        // Setting the active state only when the comparison flips avoids calls on every money
        // change.
        m_playerData.Money.Select(money => (money >= amount))
            .DistinctUntilChanged().SubscribeToActive(gameObject).AddTo(this);
	}

}
