/*
 * Responds to each found suitcase one second later by starting a slerp from its source's position
 * and posting a localized notification; TakeUntilDestroy ends both subscriptions with this object.
 */
using UnityEngine;
using Zenject;
using UniRx;
using System;

public class SuitcaseFoundManager : MonoBehaviour
{
	[Inject]
	SuitcaseRunner suitcaseRunner;
	[Inject]
	LocalizationService localization;
	[Inject]
	UIState uiState;

	public Transform AdSource;
	public SlerpManager slerps;

	[PostInject]
	void Init()
	{
		var found = suitcaseRunner.SuitcasesFound.Delay(TimeSpan.FromSeconds(1)).TakeUntilDestroy(this);

		found.Select(s => sourceToTransform(s))
			.Subscribe(source =>
				{
					slerps.SlerpFromHud(source.position);
				});
		// The key appends the source's ToString() text to Suitcase.Found.From.
		found.Select(s => "Suitcase.Found.From" + s)
			.Select(key => localization.Text(key))
			.Subscribe(message => uiState.Notifications.OnNext(message));
	}

	Transform sourceToTransform(SuitcaseSource source)
	{
		return AdSource;
	}
}
