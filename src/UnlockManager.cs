/*
 * Drives a lot's unlock button and shows the structure cost as its price. The button is visible
 * only while the lot is not active, and a click buys the unlock with gold. It is enabled only when
 * the player's money covers the cost, no carnival is on and the empty sequence popup is not open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class UnlockManager : LotSpecificManager
{
	// Unlock

	public Text UnlockPrice;

	[Inject]
	protected PlayerData player;

	[Inject]
	GameService gameService;

	[Inject]
	CarnivalRunner carnivalRunner;

	[Inject]
	UIState uiState;

	protected override void bindSubscriptions()
	{
		economy.Select(e => Big.BigString.ToString(e.structureCost, 2)).SubscribeToText(UnlockPrice).AddTo(this);

		bindUnlocking();
		bindUnlockVisibility();
		bindUnlockEnabled();
	}

	private void bindUnlocking()
	{
		// The cost is read from the current economy at click time. UnlockLot runs only through
		// BuyWithGold's callback.
		gameObject.GetComponent<Button>().OnClickAsObservable().Subscribe(
			_ => gameService.BuyWithGold(economy.Value.structureCost, () => economyRunner.UnlockLot()) 
		).AddTo(this);
	}

	private void bindUnlockVisibility()
	{
		myState.Active.Select(a => !a).SubscribeToActive(gameObject).AddTo (this);
	}

	private void bindUnlockEnabled()
	{
		// DistinctUntilChanged keeps the button's interactable state from being reset when
		// repeated emissions give the same result.
		Observable.CombineLatest(
				player.Money, economy,
				(m,e) => (m >= e.structureCost)
			)
			.And(
				carnivalRunner.CarnivalEventOn.Select(isOn => !isOn)
			)
			.And(
				uiState.MenuOpen.Select(menu => (menu != Menu.EmptySequencePopup))
			)
			.DistinctUntilChanged()
			.SubscribeToInteractable(gameObject.GetComponent<Button>()).AddTo(this);
	}
}
