/*
 * Exposes a goal's data together with observable streams of its progress and completion.
 */
using System;
using UniRx;
using UnityEngine;
using Big;

public class PlayerGoalItem
{
    public IObservable<PlayerGoalItem> Completed;
    public PlayerGoalData GoalData { get; protected set; }
    public IObservable<BigDouble> Progress;
}
