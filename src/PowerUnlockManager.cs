using System;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;


// there should be one Instance of this per Lot (idenified by lot number)
public class PowerUnlockManager : LotSpecificManager {

	[Inject] protected PlayerData player;
	[Inject] GameService gameService;

	public Text UnlockPrice;

	protected override void bindSubscriptions() {
		// bind the Unlock price from the EconomyRunner of the Lot
		economyRunner.PowerUnlockPrice
			.Select(p => BigString.ToString(p, 2))
			.SubscribeToText(UnlockPrice)
			.AddTo(this);
		// bind the button's interaction state / visibility state, position and button click
		bindUnlocking();
		// Visibility and enabled state are bound on the same button object.
		bindUnlockVisibility();
		bindUnlockEnabled();
	}

	void bindUnlocking() =>
		// on button click, unlock the site for this power plant
		(gameObject.GetComponent<Button>()
			.OnClickAsObservable())
				.Subscribe(_ => gameService.BuyWithGold(economyRunner.PowerUnlockPrice.Value,
						() => myState.PowerLevel.Value = 1))
				.AddTo(this);

	void bindUnlockVisibility() =>
		// show unlock only if the site is active and not automated
		myState.Active
			.And(myState.Automated.Select(auto => !auto))
				.SubscribeToActive(gameObject)
				.AddTo(this);

	void bindUnlockEnabled() =>
		// enable the button if the user can afford the unlock
		player.Money.CombineLatest(economyRunner.PowerUnlockPrice, (m,p) => m >= p)
			.DistinctUntilChanged()
			.SubscribeToInteractable(gameObject.GetComponent<Button>())
			.AddTo(this);
}
