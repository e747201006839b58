/*
 * Plain data for one player goal: ID, requirement and prerequisite tasks, rewards, text,
 * completion popup.
 */
using System.Collections.Generic;

public class PlayerGoalData
{
  public string           ID;
  public PlayerGoalTask   Requirement;
  public PlayerGoalTask   PreReq;
  public List<Reward>     Rewards;
  public string           GoalText;
  public Menu             CompletedPopup;
}
