/*
 * Drives the card animation shown when a suitcase grants blueprints for a building. It counts the
 * building's blueprints up from the reward's Before value to its After value, shows the remaining
 * count, plays a rising pitch for each step and rebuilds the building icon. Setup must run before
 * Start, because Start reads the stored reward. Start decides whether the reward is a new
 * building, an upgrade or a plain gain, publishes that on SuitcaseRunner, then waits on
 * ShowingSequence. bindCardSequence then wires one timed count stream into the texts, audio, icon
 * and both slider managers, with every subscription tied to this component's lifetime.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BlueprintBuildingManager : MonoBehaviour
{
    [SerializeField] private float LevelIncrementDelayInitial = 1;
    [SerializeField] private float LevelIncrementDelay = 0.1f;

    [Inject]        private SuitcaseRunner sRunner;
    [Inject]        private BlueprintLevels blueprintLevels;
    [Inject]        private GameInstantiator instantiator;
    [Inject]        private LocalizationService loc;

    [SerializeField] private Text      BlueprintAmountText;
    [SerializeField] private Text      BlueprintRequirementText;
    [SerializeField] private Text      BusinessNameText;
    [SerializeField] private Transform BuildingIconContainer;
    /// <summary>
    /// When set, an upgrade starts from the previous visual level, and the icon is rebuilt each
    /// time the count reaches the next requirement.
    /// </summary>
    [SerializeField] private bool UpdateBuildingIconDuringTheSequence;
    [SerializeField] private GameObject SliderContainer;
    [SerializeField] private GameObject PlatinumSliderContainer;

    BuildingRewardedSuitcase m_reward;
    GameObject       m_buildingIcon;

    void Start()
    {
        // Each ShowingSequence change is applied one frame later, hiding the icon and business
        // name while a sequence is showing.
        sRunner.ShowingSequence.DelayFrame(1)
               .Subscribe(showing =>
               {
                    BuildingIconContainer.gameObject.SetActive(!showing);
                    BusinessNameText.transform.parent.gameObject.SetActive(!showing);
               })
               .AddTo(this);  //hide icon added before.

        // Both counts go through the level table, so equal structure levels mean the reward stayed
        // inside one level.
        var before    = blueprintLevels.CurrentLevel(m_reward.Before.ToInt()).StructureLevel;
        var after     = blueprintLevels.CurrentLevel(m_reward.After.ToInt()).StructureLevel;
        // BuildingState.Level holds the count after the reward, so this is the visual level the
        // building ends on.
        var visualLvl = blueprintLevels.CurrentLevel(m_reward.BuildingState.Level.Value).CurrentVisualLevel();

        var upgrading = before != after;
        // Only the step from structure level 0 to 1 counts as a new building; a jump from 0 to 2
        // is handled as an upgrade.
        var newBuilding = before == 0 && after == 1;

        if     (newBuilding) sRunner.NewBuildingFound.Value   = m_reward;
        else if(upgrading)
        {
            sRunner.BuildingUpgradeFound.Value = m_reward;
            // The icon starts one visual level back so the sequence can advance it when the bar
            // fills.
            if(UpdateBuildingIconDuringTheSequence)
                visualLvl = blueprintLevels.CurrentLevel(m_reward.BuildingState.Level.Value).PreviousVisualLevel();
        }

        setupBuildingIcon(visualLvl);

        BlueprintRequirementText.gameObject.SetActive(!newBuilding);

        // Binds the card sequence once, on the first false from ShowingSequence, or on its first
        // value of any kind for a new building; Take(1) stops later changes from binding again.
        sRunner.ShowingSequence.Where(showing => !showing || newBuilding)
               .Take(1)
               .Subscribe(_ => bindCardSequence())
               .AddTo(this);
    }


    void bindCardSequence()
    {
        // Level is the post-reward count, so subtracting the reward amount gives the count the
        // animation starts from.
        var blueprintsGotten = m_reward.BuildingState.Level.Select(lvl => lvl - m_reward.Reward.Amount());
        // Kept as a settable property because barIsEmpty overwrites it as the count passes each
        // requirement, and the requirement and next-level streams derived from it follow.
        var currentBlueprintLevel = blueprintsGotten.Select(prints => blueprintLevels.CurrentLevel(prints))
                                                    .ToReactiveProperty();
        var currentBlueprint = currentBlueprintLevel.Select(level => level.BlueprintRequirement).ToReadOnlyReactiveProperty();
        var nextLevel = currentBlueprint.Select(level => blueprintLevels.NextLevel(level))
                                        .TakeUntilDestroy(this);
        var nextLevelReq = nextLevel.Select(level => level.BlueprintRequirement).ToReadOnlyReactiveProperty();

        // suitcaseLevels is built from timers, so each subscription below runs its own timed
        // sequence of the same values.
        var suitcaseLvls = suitcaseLevels(m_reward).TakeUntilDestroy(this);

        // Shows how many blueprints are still to be added: with After 13 and a start of 10 it
        // reads 3, 2, 1, 0.
        suitcaseLvls.Select(lvl => m_reward.After.ToInt() - lvl)
                    .SubscribeToText(BlueprintAmountText)
                    .AddTo(this);

        suitcaseLvls.Select(lvl => lvl != m_reward.After.ToInt())
                    .SubscribeToActive(BlueprintAmountText.transform.parent.gameObject)
                    .AddTo(this);

        const float increment = 0.15f;
        // Scan ignores the level and adds 0.15 for each emission, so the pitch runs 0.15, 0.30,
        // 0.45 from the starting value onward.
        suitcaseLvls.Scan(0f, (a, b) => a + increment)
                    .Select(p => new AudioEvent("pitch_blueprint_level", p, null))
                    .Subscribe(e => AudioController.Instance.QueueEvent(e))
                    .AddTo(this);

        // True only while the latest step went from 0 to 1; DistinctUntilChanged passes only the
        // flips, and the value starts false.
        var newCardFounds = suitcaseLvls.CombineLatest(suitcaseLvls.Previous(), (current, previous) => current == 1 && previous == 0)
                                        .DistinctUntilChanged()
                                        .ToReadOnlyReactiveProperty(false);

        // Emits a count whenever it equals the current next requirement; nextLevelReq follows
        // currentBlueprintLevel, so updating that property below moves the target on to the
        // following level.
        var barIsEmpty = suitcaseLvls.Where(level => level == nextLevelReq.Value).ToReadOnlyReactiveProperty();
        barIsEmpty.Subscribe(l =>
             {
                 currentBlueprintLevel.Value = blueprintLevels.CurrentLevel(l);
             }).AddTo(this);

        // Skipped while the first card of a new building is showing, so that icon stays as set in
        // Start.
        if (UpdateBuildingIconDuringTheSequence)
            barIsEmpty.Where(lvl => !newCardFounds.Value)
                      .Subscribe(lvl =>
                       {
                          var levels = blueprintLevels.CurrentLevel(lvl);
                          setupBuildingIcon(levels.CurrentVisualLevel());
                      })
                      .AddTo(this);


        // Both slider managers get the same streams, and each subscribes separately to its own
        // timer run.
        SliderContainer.GetComponent<CardSliderManager>().Init(m_reward.BuildingState, suitcaseLvls, currentBlueprintLevel.TakeUntilDestroy(this), nextLevel);
        PlatinumSliderContainer.GetComponent<CardSliderManager>().Init(m_reward.BuildingState, suitcaseLvls, currentBlueprintLevel.TakeUntilDestroy(this), nextLevel);
    }

    /// <summary>
    /// Must be called before Start; the amount text starts at the full reward and is replaced by
    /// the countdown once bindCardSequence runs.
    /// </summary>
    public void Setup(BuildingRewardedSuitcase r, string locTitle)
    {
        m_reward = r;

        BusinessNameText.text     = loc.Text(locTitle);
        BlueprintAmountText.text  = m_reward.Reward.Amount().ToString();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the new icon is created on the next
    /// frame and the two never share the container; with no icon yet, it is created at once.
    /// </summary>
    void setupBuildingIcon(int visualLvl)
    {
        if (m_buildingIcon != null)
        {
            Destroy(m_buildingIcon);
            Observable.NextFrame()
                      .Subscribe(_ => instantiateBuildingIcon(visualLvl))
                      .AddTo(this);
        }
        else instantiateBuildingIcon(visualLvl);
    }

    void instantiateBuildingIcon(int lvl)
    {
        var prefabPath    = StructureUpgradeSequenceManager.IconPath(m_reward.BuildingState.Building, lvl);
                   m_buildingIcon = instantiator.Instantiate(prefabPath);
                   // worldPositionStays false keeps the prefab's local layout inside the
                   // container.
                   m_buildingIcon.transform.SetParent(BuildingIconContainer, false);
    }

    /// <summary>
    /// Emits the starting count at once, then after LevelIncrementDelayInitial each count up to
    /// Before plus the amount, spaced by LevelIncrementDelay: Before 10, amount 3 and delays 1 and
    /// 0.1 give 10 at once, then 11, 12 and 13 at 1.1, 1.2 and 1.3 seconds. An amount of 0 emits
    /// only the start.
    /// </summary>
    IObservable<int> suitcaseLevels(RewardGiven suitcase)
    {
        var amount = suitcase.Reward.Amount();
        var startingLevel = suitcase.Before.ToInt();

        return Observable.Timer(TimeSpan.FromSeconds(LevelIncrementDelayInitial))
                         .SelectMany(_ => Enumerable.Range(1, amount))
                         .SelectMany(increment => Observable.Return(startingLevel + increment).Delay(TimeSpan.FromSeconds(increment * LevelIncrementDelay)))
                         .StartWith(startingLevel);
    }

    /// <summary>
    /// Maps a reward to its localization key: building rewards use the building id, gems, coins and
    /// love have fixed keys, and any other type throws; the cast relies on building rewards
    /// arriving as BuildingRewardedSuitcase.
    /// </summary>
    string suitcaseTitleKey(RewardGiven suitcase)
    {
        if (suitcase.Reward.isBuildingReward())
        {
            var buildingSuitcase = (BuildingRewardedSuitcase) suitcase;

            return $"businessName.{buildingSuitcase.BuildingState.Building.id}";
        }

        if (suitcase.Reward.Type == RewardType.addToGems)
            return "Suitcase.Reward.Gems";
        if (suitcase.Reward.Type == RewardType.multiplyCoins)
            return "Suitcase.Reward.Coins";
        if (suitcase.Reward.Type == RewardType.multiplyLove)
            return "Suitcase.Reward.Love";

        throw new SystemException("Unknown Reward: " + suitcase.Reward.Type);
    }
}
