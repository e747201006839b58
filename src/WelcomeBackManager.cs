/*
 * Drives the welcome-back panel. It shows the sum of uncollected profit across all economy
 * runners, and shows either the double button or the continue button depending on ad readiness and
 * daily caps. After the double-earnings ad, it doubles each runner's profit while the label rolls
 * up.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Big;
using Zenject;

public class WelcomeBackManager : MonoBehaviour
{

	[Inject]
	GameService game;

	[Inject]
	AdService Ads;

	[Inject]
	BaseData Data;

	[Inject]
	LocalizationService localization;

    [Inject]
    FrequencyCaps AdCaps;

    public Text GoldEarnedText;

	private bool m_rollText = false;
	private BigDouble m_textRollSpeed = 1;
	private BigDouble m_maxProfitRollValue = 0;
	private ReactiveProperty<BigDouble> m_profitRollValue;
	public GameObject DoubleButton;
	public GameObject LetsGoButton;

	private ReactiveProperty<bool> DailyAdReady;

	private ReactiveProperty<BigDouble> m_notCollected;

	[Inject]
	UIState uiState;

	private void Start()
	{
		// we can listen to ad notifications here too!, UiState.cs should be better and cleaner :(
		Ads.AdsWatched.Where(adWatched => adWatched.placement == AdPlacement.dailydouble).Subscribe(_ =>
		{
			DoubleEarningsAdWatched();
		}).AddTo(this);

        // use the daily caps to determin ad needed
        DailyAdReady = Ads.AdReady.CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.dailydouble), (l, r) => (l ? r : false)).TakeUntilDestroy(this).ToReactiveProperty();

        m_notCollected = new ReactiveProperty<BigDouble>(new BigDouble(0));

		// Replaces the value set on the line above. CombineLatest waits until every runner's
		// profit stream has produced a value.
		m_notCollected = game.EconomyRunners
			.Select(m => m.Value.myState.AccumulatedProfit)
			.CombineLatest()
			.Select((vals) => vals.Aggregate(new BigDouble(0), (a, b) => a + b))
			.TakeUntilDestroy(this)
			.ToReactiveProperty();

		m_profitRollValue = new ReactiveProperty<BigDouble>(0);
		// A roll value of zero or less means no roll is running, so the label shows the live
		// total. DistinctUntilChanged stops the Switch from resubscribing on every tick.
		var shownProfitValue = m_profitRollValue
			.Select(r => r <= 0)
			.DistinctUntilChanged()
			.Select(regular => regular ? m_notCollected : m_profitRollValue)
			.Switch();

		var profitAsStringValue = shownProfitValue
			.Select(value => BigString.ToString(value, 2));

		profitAsStringValue.SubscribeToText(GoldEarnedText).AddTo(this);

		DailyAdReady.Subscribe(showAd =>
		{
			DoubleButton.SetActive(showAd);
			LetsGoButton.SetActive(!showAd);
		}).AddTo(this);
	}

	private void Update()
	{
		if (m_rollText)
		{
			m_profitRollValue.Value += m_textRollSpeed * Time.deltaTime;
			if (m_profitRollValue.Value >= m_maxProfitRollValue)
			{
				m_rollText = false;
				// Setting this back to zero returns the label to the live total, which by then
				// includes the doubling.
				m_profitRollValue.Value = 0;
			}
		}
	}

	public void DoubleButtonClicked()
	{
		Ads.ShowAd(AdPlacement.dailydouble);
	}

	public void DoubleEarningsAdWatched()
	{
		RollEarnings(2);

		game.EconomyRunners.ToList().ForEach((m) =>
		{
			m.Value.myState.AccumulatedProfit.Value *= 2;
		});
	}

	public void RollEarnings(float multiplier = 1)
	{
		m_profitRollValue.Value = m_notCollected.Value;
		m_maxProfitRollValue = multiplier * m_profitRollValue.Value;
		// With multiplier 2 and a total of 100, the label climbs from 100 to 200 at 50 per second,
		// which takes about two seconds.
		m_textRollSpeed = m_maxProfitRollValue / (2 * multiplier);
		m_rollText = true;
	}
}
