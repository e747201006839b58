/*
 * Feeds the runner's UnseenInfoAvailable stream into SubscribeToActive for this object, disposing
 * the subscription with this component.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class ZaltatiaIndicatorManager : MonoBehaviour
{
    [Inject] ZaltatiaRunner zaltatia;

    [PostInject]
    private void Init()
    {
        zaltatia.UnseenInfoAvailable.SubscribeToActive(gameObject).AddTo(this);
    }
}
