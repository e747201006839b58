/*
 * Binds the tax break popup's texts and buttons to the shared TaxbreakRunner streams, and decides
 * what the ad button does. Init fills the duration and description texts once. The multiplier, the
 * timer and the active/inactive buttons follow the runner's reactive values, and AddTo ties each
 * subscription to this component's lifetime. TryShowAd either flags the runner or shows a taxbreak
 * ad.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class TaxBreaksPopupManager : MonoBehaviour
{
	[Inject]
	GameSettings gameSettings;

	[Inject]
	LocalizationService localization;

	[Inject]
	TaxbreakRunner taxbreakRunner;

	[Inject]
	Economies economies;

	[Inject]
	PlayerData playerData;

	[Inject]
	AdService adService;

	public Text InActiveMultiplier;
	public Text InActiveDuration;
	public Text TaxbreakMultiplierText;
	public Text TaxbreakExtendPopupTimerText;
	public Text TaxbreakExtendPopupDescriptionText;
	public GameObject TaxbreakActiveButton;
	public GameObject TaxbreakInActiveButton;

	[PostInject]
	void Init()
	{
		taxbreakRunner.TaxbreakProfitMultiplierText.SubscribeToText(InActiveMultiplier).AddTo(this);
		taxbreakRunner.TaxbreakProfitMultiplierText.SubscribeToText(TaxbreakMultiplierText).AddTo(this);
		// TaxBreaksWorldManager.hours turns the configured seconds into fractional hours for the
		// format string, so 5400 seconds becomes 1.5.
		InActiveDuration.text = localization.Text("taxbreaks.duration.short", TaxBreaksWorldManager.hours(gameSettings.TaxbreakDuration));
		TaxbreakExtendPopupDescriptionText.text = localization.Text("taxbreaks.extend.description", TaxBreaksWorldManager.hours(gameSettings.TaxbreakExtendTime), TaxBreaksWorldManager.hours(gameSettings.TaxbreakMaxDuration));
		// The two buttons are always set opposite to each other, so exactly one of them shows
		// whether the event is on or off.
		taxbreakRunner.TaxbreakEventOn.Subscribe(isOn =>
		{
			TaxbreakActiveButton.SetActive(isOn);
			TaxbreakInActiveButton.SetActive(!isOn);
		}).AddTo(this);
		taxbreakRunner.TimerText.SubscribeToText(TaxbreakExtendPopupTimerText).AddTo(this);
	}

	public void TryShowAd()
	{
		// The step that counts here is the one after the "Taxbreaks1" goal's index. If no goal has
		// that ID, FindIndex returns -1 and the compared step becomes 0.
		var tutorialStepIndex = economies.PlayerGoals.FindIndex(goal => goal.ID == "Taxbreaks1");
		// The ad is skipped only at that tutorial step while no ad is ready.
		// SetValueAndForceNotify makes subscribers fire even when the value is already true.
		if (playerData.TutorialStep.Value == tutorialStepIndex + 1 && !adService.AdReady.Value) {
			taxbreakRunner.TutorialStartWhenAdNotReady.SetValueAndForceNotify(true);
		} else {
			adService.ShowAd(AdPlacement.taxbreak);
		}
	}
}
