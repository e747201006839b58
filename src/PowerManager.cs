using UniRx;
using UnityEngine;
using UnityEngine.UI;


// there should be one Instance of this per Lot (idenified by lot number)
public class PowerManager : PlantingManager {

	public Slider ShortageSlider;

	protected override void bindPriceAndLevel() {
		// bind Price,Level and Milestones as defined in PlantingManager
		Price = economyRunner.CurrentPowerPrice;
		Level = myState.PowerLevel;
		Milestones = economyRunner.PowerMilestones;
		AquiredMilestones = economyRunner.AquiredPowerMilestones;
		LifetimeUpgrade = player.LifetimePowers;
		// then initialize the Shortage Slider, as is unique to Power
		bindShortageSlider();
	}

	void bindShortageSlider() {
		// [0,1] if we are Level 150 and the power shortage is at 45,
		// and the next milestone is at 200
		Level.CombineLatest(Milestones,
			economyRunner.PowerRequirement, 
			(l,m,requirement) => {
					
				// With no next milestone, 2*l is used as the upper bound. With no previous
				// milestone, 0 is used as the lower bound.
				var nextMilestone = m.next(l);
				var nextLevel = nextMilestone != null ? nextMilestone.level : 2*l;
				var previousMilestone = m.previous(l);
				var previousLevel = previousMilestone != null ? previousMilestone.level : 0;

				// For example, level 150, requirement 45, previous milestone 0 and next milestone
				// 200 give 45/200 = 0.225.
				return (float) (requirement - previousLevel) / (nextLevel - previousLevel);
		})
			.Subscribe(v => ShortageSlider.value = v)
			.AddTo(this);
		// to prevent jumps, we hide this at the same time as the Power Warning (shortage value)
		economyRunner.PowerShortage.SubscribeToActive(ShortageSlider.gameObject)
			.AddTo(this);
	}
}
