using System;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using Zenject;


public class PowerShortageNotificationManager: LotSpecificManager {

	[Inject] UIState uiState;

	public Animator ShortageAnimator;

	protected override void bindSubscriptions() {
		// notify the user when we have allocated more power than is available
		gameObject.SetActive(false);
		// Only true values turn the object on. Hiding happens through the ShortageCleared
		// animation trigger.
		economyRunner.PowerShortage
			.Where(active => active)
			.SubscribeToActive(gameObject)
			.AddTo(this);
		// if we are no longer power short, hide us. 
		economyRunner.PowerShortage
			.Where(active => active)
			.SelectMany(_ => economyRunner.PowerShortage.Where(active => !active).Take(1))
			.Subscribe(_ => ShortageAnimator.SetTrigger("ShortageCleared"))
			.AddTo(this);
	}
    
	// needed so we close the power shortages when we close the AreaView
	public void Disable() => gameObject.SetActive(false);
}
