/*
 * Loads the "player_goals" table and builds one PlayerGoalData per data row. Each row holds an ID,
 * a requirement, a reward list, goal text and the popup menu shown on completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;


public class PlayerGoalParser {

	static Func<string[], PlayerGoalData> parseGoal = line => new PlayerGoalData {
		ID = TSVExtracting.asString(line, 0, TSVExtracting.toError<string>(line)),
		Requirement = TSVExtracting.asCustom(line, 1, s => PlayerGoalParser.ParseRequirement(s), TSVExtracting.toError<PlayerGoalTask>(line)),
		Rewards = TSVExtracting.asCustom(line, 2, s => PlayerGoalParser.ParseRewards(s), TSVExtracting.toError<List<Reward>>(line)),
		GoalText = TSVExtracting.asString(line, 3, TSVExtracting.toError<string>(line)),
		CompletedPopup = TSVExtracting.asEnum<Menu>(line, 4, TSVExtracting.toError<Menu>(line))
	};

	/// <summary>
	/// The rewards column is comma-separated, and each piece is parsed on its own, so "a,b" yields
	/// two rewards.
	/// </summary>
	private static List<Reward> ParseRewards(string line) {
		var rewardLines = line.Split(',');
		return rewardLines.Select(s => Reward.parseReward(s)).ToList();
	}

	private static PlayerGoalTask ParseRequirement(string line) {
		// The requirement text has the form type X amount. The first piece is read as a
		// PlayerGoalTaskType name and the second as a BigDouble, so "…X25" gives Amount 25.
		var requirementLines = line.Split('X');
		var task = new PlayerGoalTask();
		task.Type = TSVExtracting.asEnum<PlayerGoalTaskType>(requirementLines, 0, TSVExtracting.toError<PlayerGoalTaskType>(requirementLines));
		task.Amount = TSVExtracting.asBigDouble(requirementLines, 1, TSVExtracting.toError<BigDouble>(requirementLines));
		return task;
	}

	public static List<PlayerGoalData> ParseGoals() {
		// Skip(1) drops the header row.
		var lines = TSVParser.parser.parseResource("player_goals").Skip(1);
		return lines.Select(parseGoal).ToList();
		
	}
}
