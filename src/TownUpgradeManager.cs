/*
 * Shows an upgrade badge when more upgrades are available than the player had already seen, and
 * turns the Google Games button on at startup.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class TownUpgradeManager : MonoBehaviour
{
	[Inject]
	PlayerUpgrades playerUpgrades;
	[Inject]
	PlayerData playerData;

	public GameObject UpgradeNotification;

	public GameObject GoogleGamesButton;

	[PostInject]
	void Init()
	{
		GoogleGamesButton.SetActive(true);
		InitializeUpgradeAvailableNotification();
	}

	public void InitializeUpgradeAvailableNotification()
	{
		// The count runs from 0 to 2: one for an affordable coin item and one for an allowed love
		// item.
		var availableCounts = Observable.CombineLatest(
		                                               playerUpgrades.CanAffordNextCoinItem.Select(a => a ? 1 : 0),
		                                               playerUpgrades.IsAllowedToBuyNextLoveItem.Select(a => a ? 1 : 0),
		                                               (a, b) => a + b
		).ToReactiveProperty();

		// Holds the lowest count already seen. It follows the count down at once, and on disable
		// it is reset to the current count, so closing the view marks what it showed as seen.
		var minimumSeen = new ReactiveProperty<int>(0);

		availableCounts.Where(a => a < minimumSeen.Value).Subscribe(m => minimumSeen.Value = m).AddTo(this);
		gameObject.OnDisableAsObservable().Subscribe(a => minimumSeen.Value = availableCounts.Value).AddTo(this);

		IObservable<bool> shouldShow = Observable.CombineLatest(
			availableCounts,
			minimumSeen,
			(avail, min) => avail > min  ).DistinctUntilChanged();

		shouldShow.SubscribeToActive(UpgradeNotification ).AddTo(this);
	}
}
