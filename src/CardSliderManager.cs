/*
 * Shows a building card's level and its blueprint progress toward the next level, as text and as a
 * slider, and hides the card at platinum levels. Init accepts optional streams so callers or
 * subclasses can supply their own. Any stream not supplied is built from the building state and
 * BlueprintLevels.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CardSliderManager : MonoBehaviour {

    [Inject]
    private BlueprintLevels blueprintLevels;

    public Text CardLevel;
    public Text CardAmount;
    public Slider CardSlider;

    protected IObservable<BlueprintLevel> currentLevels;
    protected IObservable<BlueprintLevel> nextLevels;
    protected IObservable<int> levels;
    protected BuildingState state;

    public void Init(BuildingState state,IObservable<int> _levels = null, IObservable<BlueprintLevel> _currentLevels = null, IObservable<BlueprintLevel> _nextLevels = null)
    {
        this.state = state;
        // levels must be assigned first, because the default current and next streams are built
        // from this field.
        this.levels = _levels ?? createLevels();
        this.currentLevels = _currentLevels ?? createCurrentLevels();
        this.nextLevels = _nextLevels ?? createNextLevels();
        bindLevel();
        bindAmount();
        bindSlider();
        bindVisibility();
    }

    protected IObservable<int> createLevels()
    {
        return state.Level.TakeUntilDestroy(this);
    }

    protected IObservable<BlueprintLevel> createCurrentLevels()
    {
        return levels.Select(lvl => blueprintLevels.CurrentLevel(lvl)).TakeUntilDestroy(this);
    }

    protected IObservable<BlueprintLevel> createNextLevels()
    {
        return levels.Select(lvl => blueprintLevels.NextLevel(lvl)).TakeUntilDestroy(this);
    }

    protected virtual void bindLevel()
    {
        currentLevels.Select(bl => bl.StructureLevel).SubscribeToText(CardLevel);
    }

    protected virtual void bindAmount()
    {
        // Shows progress within the current band. Example: a current requirement of 10, a next
        // requirement of 30 and level 15 give 5/20.
        currentLevels.CombineLatest(nextLevels, levels, (currentLevel, nextLevel, lvl) => (lvl - currentLevel.BlueprintRequirement) + "/" + (nextLevel.BlueprintRequirement - currentLevel.BlueprintRequirement)).SubscribeToText(CardAmount);
    }

    protected virtual void bindSlider()
    {
        // Multiplying by 1.0f makes the division floating point, so the same case gives 0.25
        // instead of 0. CombineLatest emits nothing until all three streams have a value.
        currentLevels.CombineLatest(nextLevels, levels, (currentLevel, nextLevel, lvl) => 1.0f * (lvl - currentLevel.BlueprintRequirement) / (nextLevel.BlueprintRequirement - currentLevel.BlueprintRequirement)).Subscribe(l => CardSlider.value = l);
    }

    protected virtual void bindVisibility()
    {
        currentLevels.Select(
            bl => !bl.isPlatinumLevel()
        ).SubscribeToActiveUntilNull(this.gameObject);
    }
}
