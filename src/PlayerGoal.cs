/*
 * Builds goal trackers that each expose two streams. Completed emits the tracker once, when its
 * condition first holds, and is delayed by one frame. Progress is a BigDouble stream for display.
 * Most trackers compare a value taken from game state against GoalData.Requirement.Amount. That
 * value may be a reactive property, the best milestone across all economy runners, a count of
 * unlocked power plants, a menu event or a building event. Each tracker ends Progress with
 * TakeUntil(Completed).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;


public class PlayerGoalItemNever : PlayerGoalItem {

	public PlayerGoalItemNever(PlayerGoalData data) {

		GoalData = data;
		// The argument only fixes the element type, so Completed never emits and Progress stays at
		// 0.
		Completed = Observable.Never<PlayerGoalItem>(this);
		Progress = new ReactiveProperty<BigDouble>(0);

	}
}

public class PlayerGoalItemBigDouble : PlayerGoalItem {

	public PlayerGoalItemBigDouble(ReactiveProperty<BigDouble> rxProperty, PlayerGoalData data) {

		GoalData = data;

		// Take(1) keeps only the first value that meets the requirement, and DelayFrame(1) pushes
		// it to the next frame. Example: with Amount 100, the values 40, 120, 150 give one
		// emission, for 120.
		Completed = rxProperty
			.Where(val => val >= data.Requirement.Amount)
			.Select(val => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		// Passes the raw values through until Completed emits, then completes.
		Progress = rxProperty
			.TakeUntil(Completed);
	}
}

public class PlayerGoalTask {
	public PlayerGoalTaskType Type;
	public BigDouble Amount;
}

public class PlayerGoalItemInt : PlayerGoalItem {

	public PlayerGoalItemInt(ReactiveProperty<int> rxProperty, PlayerGoalData data) {

		GoalData = data;

		Completed = rxProperty
			.Where(val => val >= data.Requirement.Amount)
			.Select(val => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		Progress = rxProperty
			.TakeUntil(Completed)
			.Select(val => new BigDouble(val));
	}
}

public class PlayerGoalItemBestConstructionMilestone : PlayerGoalItem {

	public PlayerGoalItemBestConstructionMilestone(GameService gameService, PlayerGoalData data) {

		GoalData = data;

		// There is one stream per economy runner. CombineLatest emits a list only once every
		// runner has emitted, and Max picks the best. Example: counts 2, 5, 3 give 5.
		var runnerMilestones = gameService.EconomyRunners.Values
			.Select(er => er.NumAcquiredConstructionMilestone.AsObservable());
		var bestMilestone = runnerMilestones
			.CombineLatest()
			.Select(list => list.Max());

		Completed = bestMilestone
			.Where(milestone => milestone >= GoalData.Requirement.Amount)
			.Select(_ => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		Progress = bestMilestone
			.TakeUntil(Completed)
			.Select(milestone => new BigDouble(milestone));
	}
}

public class PlayerGoalItemBestPowerMilestone : PlayerGoalItem {

	public PlayerGoalItemBestPowerMilestone(GameService gameService, PlayerGoalData data) {

		GoalData = data;
		
		// Same scheme as the construction tracker, but it reads each runner's power milestone
		// count.
		var runnerMilestones = gameService.EconomyRunners.Values
			.Select(er => er.NumAcquiredPowerMilestone.AsObservable());
		var bestMilestone = runnerMilestones
			.CombineLatest()
			.Select(list => list.Max());

		Completed = bestMilestone
			.Where(milestone => milestone >= GoalData.Requirement.Amount)
			.Select(_ => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		Progress = bestMilestone
			.TakeUntil(Completed)
			.Select(milestone => new BigDouble(milestone));
	}
}

public class PlayerGoalItemMenu : PlayerGoalItem {

	public PlayerGoalItemMenu(UIState uiState, PlayerGoalData data, List<Menu> menus) {

		GoalData = data;

		// Completes the first time any listed menu is opened. Requirement.Amount is not consulted.
		Completed = uiState.MenuOpen
			.Where(menu => menus.Contains(menu))
			.Select(a => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		// Progress is 1 while a listed menu is the open one and 0 otherwise.
		Progress = uiState.MenuOpen
			.TakeUntil(Completed)
			.Select(menu => new BigDouble(menus.Contains(menu) ? 1 : 0));
	}
}

public class PlayerGoalItemReplaceBuilding : PlayerGoalItem {

	public PlayerGoalItemReplaceBuilding(UIState uiState, PlayerGoalData data) {

		GoalData = data;

		// The first BuildingReplaced event completes the goal.
		Completed = uiState.BuildingReplaced
			.Select(_ => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		// StartWith(0) gives Progress an initial value before any replacement happens.
		Progress = uiState.BuildingReplaced
			.TakeUntil(Completed)
			.Select(_ => new BigDouble(1))
			.StartWith(0);
	}
}

public class PlayerGoalItemPowerUnlocks : PlayerGoalItem {

	public PlayerGoalItemPowerUnlocks(GameService gameService, PlayerGoalData data) {

		GoalData = data;

		var runnerPowerLevels = gameService.EconomyRunners.Values
			.Select(runner => runner.myState.PowerLevel.AsObservable());
		// Counts the runners whose power level is above 0. Example: levels 0, 3, 1 give 2 unlocks.
		var numUnlocks = runnerPowerLevels
			.CombineLatest()
			.Select(levels => levels.Aggregate(0, (unlocks, lvl) => unlocks + (lvl > 0 ? 1 : 0)));

		Completed = numUnlocks
			.Where(unlocks => unlocks >= GoalData.Requirement.Amount)
			.Select(_ => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		Progress = numUnlocks
			.TakeUntil(Completed)
			.Select(unlocks => new BigDouble(unlocks));
	}
}

public class PlayerGoalItemNoShortages : PlayerGoalItem {

	public PlayerGoalItemNoShortages(GameService gameService, PlayerGoalData data) {

		GoalData = data;

		var shortages = gameService.EconomyRunners.Values
			.Select(runner => runner.PowerShortage.AsObservable());
		// True while at least one runner reports a shortage.
		var anyShortage = shortages.CombineLatest().Select(shorts => shorts.Aggregate(false, (shs, sh) => shs || sh));

		// Completes on the first combined value with no shortage, which can be the very first
		// value.
		Completed = anyShortage
			.Where(shorts => !shorts)
			.Select(_ => this as PlayerGoalItem)
			.Take(1)
			.DelayFrame(1);
		Progress = anyShortage
			.TakeUntil(Completed)
			.Select(shorts => new BigDouble(shorts ? 0 : 1));
	}
}
