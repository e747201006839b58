/*
 * Runs the suitcase-opening screen: each touch hold moves an Animator one step through a fixed
 * state sequence, and the step it picks also takes the next suitcase off a queue supplied by
 * SuitcaseRunner. Init runs after injection and wires all bindings as UniRx streams. A building
 * reward counts blueprints from the before level toward the after level, driving the slider, the
 * requirement text and the level-up or new-card banners. Gem, coin and love rewards show an amount
 * card and fly up to ten slerp effects. A BlueprintFinished trigger cuts any count short, and an
 * empty queue plays the exit animation and closes the menu.
 */
using System;
using System.Linq;
using System.Threading;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Big;

public class SuitcaseOpeningManager : MonoBehaviour {
    public Text BusinessNameText;
    public Text BusinessNameRarityText;
    public Text BlueprintAmountText;
    public Text BlueprintRequirementText;
    public Text ItemsLeft;
    public Slider BlueprintAmountSlider;
    public Animator animator;
    public Button TouchController;
    public Text CurrentBlueprintLevel;
    public Text LevelUpProfitText;
    public GameObject LevelUpObject;
    public GameObject NewCardObject;
    public GameObject[] ShowOnlyOnBuildingCard;
    public float LevelIncrementDelay = 0.1f;
    public float LevelIncrementDelayInitial = 1f;
    public GameObject GemCard;
    public Text GemAmount;
    public SlerpManager GemSlerps;
    public GameObject GoldCard;
    public Text GoldAmount;
    public SlerpManager GoldSlerps;
    public GameObject LoveCard;
    public Text LoveAmount;
    public SlerpManager LoveSlerps;
    public GameObject BuildingIconContainer;

    [Inject] LocalizationService Localization;
    [Inject] SuitcaseRunner suitcaseRunner;
    [Inject] UIState uiState;
    [Inject] BlueprintLevels blueprintLevels;
    [Inject] GameInstantiator instantiator;

    /// <summary>
    /// The order of these states is the order in which touch holds advance the animator; the hashes
    /// are kept at the same indices so that a state hash can be mapped back to its name.
    /// </summary>
    static string[] animationStates = { "SuitcaseEntry", "BlueprintMove", "BlueprintApply", "BlueprintLevels", "BlueprintFinished" };
    static int[] animationStateHashes = animationStates.Select(s => Animator.StringToHash("Base Layer." + s)).ToArray();

    string nextAnimationState() => animationStates[nextAnimationStateIndex()];

    /// <summary>
    /// Returns the index of the state after the current one, so BlueprintApply (2) gives
    /// BlueprintLevels (3). Index 0 is never returned, so a hold never asks for SuitcaseEntry.
    /// </summary>
    int nextAnimationStateIndex() {
        var currentAnimationState = Array.IndexOf(animationStateHashes, animator.GetCurrentAnimatorStateInfo(0).fullPathHash);
        // From the last state (BlueprintFinished) or from an unlisted state such as a transition,
        // the next state is BlueprintMove (1), which begins the next suitcase.
        if (currentAnimationState == animationStates.Length - 1 || currentAnimationState < 0) currentAnimationState = 0;
        return currentAnimationState + 1;
    }

    [PostInject]
    protected void Init() {
        var suitcases = suitcaseRunner.SuitcaseOpenings
            .TakeUntilDestroy(this)
            .ToReactiveProperty();

        // Each change of the queue, including the Skip(1) below, sets the menu to SuitcaseOpening
        // again.
        suitcases.Subscribe(_ => uiState.MenuOpen.Value = Menu.SuitcaseOpening);

        var animationTriggers = TouchController
            .OnButtonHeldAsObservable()
            .TakeUntilDestroy(this)
            .Select(_ => nextAnimationState());

        // Only the BlueprintMove step takes a suitcase; a null result means the queue is empty.
        var suitcaseOpened = animationTriggers
            .Where(s => s == "BlueprintMove")
            .Select(s => suitcases.Value.FirstOrDefault())
            .ToReadOnlyReactiveProperty();

        var openedSuitcase = suitcaseOpened
            .Where(s => s != null)
            .ToReadOnlyReactiveProperty();

        var onSuitcaseFinished = suitcaseOpened
            .Where(s => s == null);

        onSuitcaseFinished.Subscribe(s => animator.SetTrigger("SuitcaseExit"));

        // The 0.5 second delay lets the SuitcaseExit animation start before the menus close.
        onSuitcaseFinished.Delay(TimeSpan.FromSeconds(0.5))
            .Subscribe(s => uiState.CloseMenus("SuitcaseSequenceFinished"))
            .AddTo(this);

        animationTriggers.Subscribe(trigger => animator.SetTrigger(trigger));

        // Removes the suitcase just shown from the front of the queue, so the next BlueprintMove
        // takes the following one and ItemsLeft counts down.
        openedSuitcase
            .Subscribe(_ => suitcases.Value = suitcases.Value.Skip(1));

        // Showing text to user
        suitcases
            .Select(sc => sc.Count())
            .SubscribeToText(ItemsLeft)
            .AddTo(this);

        // DistinctUntilChanged toggles the building-only objects only when the reward kind changes
        // between suitcases.
        var isBuildingSuitcase = openedSuitcase
            .Select(s => s.Reward.isBuildingReward())
            .DistinctUntilChanged();

        ShowOnlyOnBuildingCard.ToList().ForEach(
            go => isBuildingSuitcase.SubscribeToActive(go));

        openedSuitcase
            .Select(suitcase => suitcaseTitleKey(suitcase))
            .Select(nameKey => Localization.Text(nameKey))
            .SubscribeToText(BusinessNameText)
            .AddTo(this);

        openedSuitcase
            .Select(suitcase => suitcaseRarityKey(suitcase.Reward))
            .Select(nameKey => Localization.Text(nameKey))
            .SubscribeToText(BusinessNameRarityText)
            .AddTo(this);

        IObservable<RewardGiven> buildingReward = openedSuitcase.Where(s => s.Reward.isBuildingReward());
        IObservable<BuildingRewardedSuitcase> buildingSuitcase = buildingReward.Select(s => (BuildingRewardedSuitcase)s);
        IObservable<RewardGiven> resourceReward = openedSuitcase.Where(s => !s.Reward.isBuildingReward());

        buildingSuitcase
            .Select(suitcase => $"x{suitcase.Reward.Amount()}")
           .SubscribeToText(BlueprintAmountText);

        // For each building suitcase, emits blueprint counts from Before up to Before+Amount. The
        // first BlueprintFinished trigger ends the ticking and emits After at once. Switch drops a
        // previous suitcase's ticker when a new one opens.
        var levelTicker = buildingSuitcase.Select(s => suitcaseLevels(s, levelSkip(animationTriggers, s))).Switch().TakeUntilDestroy(this);
        // Builds its own copy of the counter and passes only the value equal to After, which marks
        // the end of the count.
        var levelUpAnimation = buildingSuitcase.Select(s => suitcaseLevels(s, levelSkip(animationTriggers, s)).Where(l => l == s.After.ToInt())).Switch();
        // A resource reward counts as finished after the initial delay unless a BlueprintFinished
        // trigger comes first.
        IObservable<int> resourceRewardFinished = resourceReward.Select(rs => Observable.Timer(TimeSpan.FromSeconds(LevelIncrementDelayInitial)).TakeUntil(animationTriggers.Where(t => t == "BlueprintFinished"))).Switch().Select(_ => 1);

        // Fires BlueprintFinished automatically when counting ends, unless the animator is already
        // in that last state.
        Observable.Merge(levelUpAnimation, new[] { resourceRewardFinished }).Where(a => animator.GetCurrentAnimatorStateInfo(0).fullPathHash != animationStateHashes[animationStateHashes.Length - 1]).Subscribe(_ => animator.SetTrigger("BlueprintFinished"));

        // Subtracts the reward from the building's current level, giving the blueprint count
        // before this suitcase.
        var blueprints = buildingSuitcase.Select(s => s.BuildingState.Level.Value - s.Reward.Amount());

        var blueprintLevel = blueprints.Select(level => blueprintLevels.CurrentLevel(level)).ToReactiveProperty();

        // previousLevel and nextLevel are the requirements that bound the current blueprint level;
        // the slider and the requirement text measure against them.
        var previousLevel = blueprintLevel.Select(level => level.BlueprintRequirement).ToReadOnlyReactiveProperty();
        var nextLevel = previousLevel.Select(level => blueprintLevels.NextLevel(level).BlueprintRequirement).ToReadOnlyReactiveProperty();

        var structureLevel = blueprintLevel.Select(l => l.StructureLevel);

        buildingSuitcase.Select(s => StructureUpgradeSequenceManager.IconPath(s.BuildingState.Building, 1))
            .DistinctUntilChanged()
            .Subscribe(iconPath => {
                var instance = instantiator.Instantiate(iconPath);
                // Clears the old icon before the new one is parented in; DistinctUntilChanged
                // skips this when the icon path is the same.
                BuildingIconContainer.DestroyAndNotifyChildren();
                instance.transform.SetParent(BuildingIconContainer.transform, false);
            })
            .AddTo(this);

        structureLevel.SubscribeToText(CurrentBlueprintLevel);

        levelTicker.Select(level => $"{level}/{nextLevel.Value}")
            .SubscribeToText(BlueprintRequirementText);

        // Fills the slider by progress between the two requirements; for example, with previous
        // 10, next 20 and level 15 it gives (15-10)/(20-10) = 0.5.
        levelTicker.Select(level => ((float)(level - previousLevel.Value) / (nextLevel.Value - previousLevel.Value)))
            .Subscribe(sliderLevel => BlueprintAmountSlider.value = sliderLevel);

        // True when the counter steps from 0 to 1, that is, the first blueprint of a building.
        var newCardFounds = levelTicker.CombineLatest(levelTicker.Previous(), (current, previous) => current == 1 && previous == 0)
            .DistinctUntilChanged()
            .ToReadOnlyReactiveProperty(false);

        // Reaching the next requirement counts as a level-up unless it is the new-card case.
        var levelUps = levelTicker.Where(level => level == nextLevel.Value && !newCardFounds.Value)
            .ToReadOnlyReactiveProperty();
        // Moves blueprintLevel up, which updates previousLevel and nextLevel so the slider and
        // text measure toward the next requirement.
        levelUps.Subscribe(l => blueprintLevel.Value = blueprintLevels.CurrentLevel(l));

        // Emits false once on the next BlueprintMove or SuitcaseEntry trigger, to hide banners
        // when the next card begins.
        var hideOnNextCard = animationTriggers.Where(s => s == "BlueprintMove" || s == "SuitcaseEntry").Take(1).Select(l => false);

        // Shows the banner at once, then hides it when the next card starts; Switch restarts this
        // for each new level-up.
        levelUps.Select(up => Observable.Concat(Observable.Return(true), hideOnNextCard)).Switch().SubscribeToActive(LevelUpObject);
        newCardFounds.Select(up => Observable.Concat(Observable.Return(up), hideOnNextCard)).Switch().SubscribeToActive(NewCardObject);

        // Divides the new level's profit multiplier by that of the level just below its
        // requirement, and shows the ratio as a localized percentage.
        blueprintLevel.Select(bl => bl.ProfitMultiplier / blueprintLevels.CurrentLevel(bl.BlueprintRequirement - 1).ProfitMultiplier)
            .Select(multiplier => UpgradeManager.seedBoostPercentage(multiplier))
            .Select(percentage => Localization.Text("Suitcase.Blueprint.ProfitBoost", new object[] { percentage }))
            .SubscribeToText(LevelUpProfitText);

        bindResourceCard(RewardType.addToGems, GemCard, GemAmount, GemSlerps, openedSuitcase, animationTriggers);
        bindResourceCard(RewardType.multiplyCoins, GoldCard, GoldAmount, GoldSlerps, openedSuitcase, animationTriggers);
        bindResourceCard(RewardType.multiplyLove, LoveCard, LoveAmount, LoveSlerps, openedSuitcase, animationTriggers);
    }

    /// <summary>
    /// Binds one resource card: it is shown only for its reward type, shows the gained amount and
    /// plays the slerp effects.
    /// </summary>
    void bindResourceCard(RewardType rewardType, GameObject card, Text amount, SlerpManager slerps, IObservable<RewardGiven> suitcase, IObservable<string> triggers) {
        var isRewardType = suitcase.Select(s => s.Reward.Type == rewardType)
            .DistinctUntilChanged();

        var consume = suitcase.Where(s => s.Reward.Type == rewardType);

        var received = consume
            .Select(s => s.After - s.Before);

        received.Select(a => BigString.ToString(a, 2))
            .SubscribeToText(amount);

        // Starts the effects after the initial delay or on a BlueprintLevels trigger, whichever is
        // first. It plays min(10, amount) effects 0.05 seconds apart, so an amount of 3 fires at
        // 0, 0.05 and 0.1 seconds, and 500 fires ten.
        received.SelectMany(a => Observable.Merge(Observable.Timer(TimeSpan.FromSeconds(LevelIncrementDelayInitial)).Select(b => a), triggers.Where(t => t == "BlueprintLevels").Select(b => a)).Take(1))
            .SelectMany(amnt => Enumerable.Range(0, BigDouble.Min(10, amnt).ToInt()))
            .SelectMany(i => Observable.Timer(TimeSpan.FromSeconds(i * 0.05)))
            .Subscribe(a => slerps.SlerpFromHud(card.transform.position))
            .AddTo(this);

        isRewardType.SubscribeToActive(card);
    }

    /// <summary>
    /// Maps a reward to its localization key; a reward type not listed here throws.
    /// </summary>
    string suitcaseTitleKey(RewardGiven suitcase) {
        if (suitcase.Reward.isBuildingReward()) {
            var b = ((BuildingRewardedSuitcase)suitcase).BuildingState;
            return $"businessName.{b.Building.id}";
        } else if (suitcase.Reward.Type == RewardType.addToGems) return "Suitcase.Reward.Gems";
        else if (suitcase.Reward.Type == RewardType.multiplyCoins) return "Suitcase.Reward.Coins";
        else if (suitcase.Reward.Type == RewardType.multiplyLove) return "Suitcase.Reward.Love";
        else throw new SystemException("Unknown Reward: " + suitcase.Reward.Type);
    }

    string suitcaseRarityKey(Reward reward) {
        if (reward.isBuildingReward()) {
            return "Building.Rarity." + reward.rarity();
        } else return "Suitcase.RewardType.Resource";
    }

    /// <summary>
    /// Emits the suitcase's After level on the first BlueprintFinished trigger after subscription,
    /// and then completes.
    /// </summary>
    IObservable<int> levelSkip(IObservable<string> animationTriggers, RewardGiven s) => animationTriggers
        .Where(a => a == "BlueprintFinished")
        .Select(a => s.After.ToInt())
        .Take(1);

    /// <summary>
    /// Emits Before at once. After LevelIncrementDelayInitial it emits each step Before+i after a
    /// further i*LevelIncrementDelay. With Before 3, Amount 2 and delays of 1 and 0.1, this gives 3
    /// at 0 s, 4 at 1.1 s and 5 at 1.2 s. The end trigger stops these steps and its own value is
    /// merged in.
    /// </summary>
    IObservable<int> suitcaseLevels(RewardGiven suitcase, IObservable<int> endTrigger) {
        int amount = suitcase.Reward.Amount();
        int startingLevel = suitcase.Before.ToInt();

        return Observable.Merge(Observable
                .Timer(TimeSpan.FromSeconds(LevelIncrementDelayInitial)).SelectMany(a => Enumerable.Range(1, amount))
                .SelectMany(increment => Observable
                    .Return(startingLevel + increment)
                        .Delay(TimeSpan.FromSeconds(increment * LevelIncrementDelay)))
                .StartWith(startingLevel).TakeUntil(endTrigger), new[] { endTrigger });
    }
}
