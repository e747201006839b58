/*
 * Polls Unity's internet reachability right away and then once a second, and exposes it as a
 * reactive flag that changes only when availability flips.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

public class ConnectivityService
{
    public ReactiveProperty<bool> InternetConnectionAvailable;

    [PostInject]
    public void Init()
    {
        // The leading Return(1L) gives an immediate sample, so the property has a value before the
        // first one-second tick; DistinctUntilChanged keeps steady polls from re-notifying
        // subscribers.
        InternetConnectionAvailable =
            Observable.Concat(Observable.Return(1L), Observable.Interval(TimeSpan.FromSeconds(1)))
                .Select(_ => Application.internetReachability != NetworkReachability.NotReachable)
                .DistinctUntilChanged()
                .ToReactiveProperty();
    }
}
