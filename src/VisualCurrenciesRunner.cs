/*
 * Refreshes the gem, coin and love labels from PlayerData when the cloud-sync or mailbox popup
 * opens. On each prestige reward it sets gems and coins at once and lets the love label's
 * CurrencyRunner roll from the earlier value.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Big;
using Zenject;

public class VisualCurrenciesRunner : MonoBehaviour
{

	[Inject]
	PlayerData player;

	[Inject]
	UIState uiState;

	[SerializeField]
	Text VisualCoinText;
	[SerializeField]
	Text VisualGemText;
	[SerializeField]
	Text VisualLoveText;

	[PostInject]
	void Init()
	{
		uiState
			.MenuOpen
			.Where(menu => menu == Menu.CloudSyncPopup || menu == Menu.MailboxPopup)
			.Subscribe(_ =>
			{
				VisualGemText.text = player.Gems.Value.ToString();
				VisualCoinText.text = BigString.ToString(player.Money.Value.Floor(2), 2);
				VisualLoveText.text = BigString.ToString(player.Love.Value.Floor(2), 2);
			}).AddTo(this);

		uiState
			.PrestigeHearts
			.Subscribe((r) => SetupPrestigeRolling(r))
			.AddTo(this);


	}



	private void SetupPrestigeRolling(RewardGiven r)
	{
		// GEM VALUE
		VisualGemText.text = player.Gems.Value.ToString();
		VisualCoinText.text = BigString.ToString(player.Money.Value.Floor(2), 2);


		// Hearts
		CurrencyRunner cr = VisualLoveText.GetComponent<CurrencyRunner>();
		cr.SetupVisualCurrency(BigString.ToString(r.Before.Floor(2), 2));
		// The 0.6 second delay shows the earlier value first, and AddTo cancels the pending roll
		// if this object is destroyed.
		Observable.Return(true)
			.Delay(System.TimeSpan.FromSeconds(0.6f))
			.Subscribe(_ =>
			{
				cr.SetRollResourceText(r);
			})
			.AddTo(this);
	}



}
