/*
 * Drives the world-map tax break entry from TaxbreakRunner. The ready, not-available and active
 * objects are switched by combining availability with the event flag. The entry button can be
 * pressed only while tax breaks are available, and the timer and multiplier texts mirror the
 * runner. It also holds the static hours helper that the popup uses to format durations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class TaxBreaksWorldManager : MonoBehaviour
{
	[Inject]
	UIState uiState;

	[Inject]
	GameSettings gameSettings;

	[Inject]
	LocalizationService localization;

	[Inject]
	TaxbreakRunner taxbreakRunner;

	public GameObject TaxBreakReady;
	public GameObject TaxBreakNotAvailable;
	public GameObject TaxBreakActive;
	public Button TaxBreakEntry;

	public GameObject TaxbreakTimer;
	public Text TaxbreakTimerText;
	public Text TaxbreakMultiplierText;

	[PostInject]
	void Init()
	{
		// While the event runs, Ready and NotAvailable are both hidden and only Active shows.
		// Otherwise exactly one of Ready or NotAvailable shows, chosen by availability.
		// CombineLatest emits only after both streams have produced a value.
		Observable.CombineLatest(taxbreakRunner.TaxBreaksAvailable, taxbreakRunner.TaxbreakEventOn, (available, isOn) => available && !isOn)
			.SubscribeToActive(TaxBreakReady)
			.AddTo (this);
		taxbreakRunner.TaxBreaksAvailable.SubscribeToInteractable(TaxBreakEntry).AddTo(this);
		Observable.CombineLatest(taxbreakRunner.TaxBreaksAvailable, taxbreakRunner.TaxbreakEventOn, (available, isOn) => !available && !isOn)
			.SubscribeToActive(TaxBreakNotAvailable)
			.AddTo (this);
		taxbreakRunner.TaxbreakEventOn.SubscribeToActive(TaxBreakActive).AddTo(this);
		taxbreakRunner.TaxbreakEventOn.Subscribe(isOn => TaxbreakTimer.SetActive(isOn)).AddTo(this);
		taxbreakRunner.TimerText.SubscribeToText(TaxbreakTimerText).AddTo(this);
		taxbreakRunner.TaxbreakProfitMultiplierText.SubscribeToText(TaxbreakMultiplierText).AddTo(this);
	}

	/// <summary>
	/// Returns fractional hours, not whole ones: 3600 seconds gives 1.0 and 900 seconds gives 0.25.
	/// </summary>
	public static double hours(float seconds)
	{
		return TimeSpan.FromSeconds(seconds).TotalHours;
	}
}
