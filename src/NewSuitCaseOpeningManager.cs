/*
 * Drives the suitcase-opening screen as a reactive pipeline over the incoming reward sequence.
 * Each time the player holds the touch button, the first remaining reward is taken, the sequence
 * is shortened by one, and a resource or blueprint card is built under the content transform.
 * Resource cards also roll the matching on-screen currency counter after their slerp finishes.
 * When the sequence becomes empty, input is disabled, and the exit animation and a delayed close
 * button follow. CloseSequenceCompleted must then run to destroy the cards and let the next
 * suitcase reset the counters.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using Button = UnityEngine.UI.Button;
using Text = UnityEngine.UI.Text;
using TimeSpan = System.TimeSpan;

public class NewSuitCaseOpeningManager : MonoBehaviour
{
    [Inject] private SuitcaseRunner suitcaseRunner;
    [Inject] private UIState uiState;
    [Inject] private GameInstantiator instantiator;
    [Inject] private PlayerData player;

    [SerializeField] private UnityEngine.UI.Button TouchController;
    [SerializeField] private UnityEngine.UI.Text ItemsLeft;

    [SerializeField] private Transform BluePrintContentTransform;

    [SerializeField] private GameObject BluePrintLovePrefab;
    [SerializeField] private GameObject BluePrintCoinPrefab;
    [SerializeField] private GameObject BluePrintGemPrefab;

    [SerializeField] private GameObject BluePrintCommonPrefab;
    [SerializeField] private GameObject BluePrintRarePrefab;
    [SerializeField] private GameObject BluePrintLegendaryPrefab;

    [SerializeField] private GameObject CloseSequenceButton;

    [SerializeField] private GameObject FingerNode;

    [SerializeField] private Animator SuitcaseAnimator;
    [SerializeField] private SlerpManager CoinSlerp;
    [SerializeField] private SlerpManager GemSlerp;
    [SerializeField] private SlerpManager LoveSlerp;

    [SerializeField] private CurrencyRunner VisualCoinText;
    [SerializeField] private CurrencyRunner VisualGemText;
    [SerializeField] private CurrencyRunner VisualLoveText;

    /// <summary>
    /// Limits SetupVisualCurrencies to the first emission of a suitcase. Rewards re-emits after
    /// every card taken, and the shortened sequence would no longer hold the earlier Before values.
    /// It is cleared in CloseSequenceCompleted.
    /// </summary>
    private bool m_visualTextsSet;

    /// <summary>
    /// Every card created for the current suitcase, destroyed and cleared when the sequence closes.
    /// </summary>
    private List<GameObject> m_rewardCards = new List<GameObject>();
    
    [PostInject]
    protected void Init()
    {
        // Holds the rewards still to be shown. Its Value is replaced with a shorter sequence on
        // each card taken, and every replacement re-notifies the subscribers below in the order
        // they were registered.
        var rewards = suitcaseRunner.SuitcaseOpenings
            .TakeUntilDestroy(this)
            .ToReactiveProperty();


        rewards.Subscribe(r =>
        {
            TouchController.interactable = true;
            uiState.MenuOpen.Value = Menu.SuitcaseOpening;
            CloseSequenceButton.SetActive(false);
            if (!m_visualTextsSet) SetupVisualCurrencies(r.ToList());
        });



        var touchControllerStream = TouchController.OnButtonHeldAsObservable()
            .TakeUntilDestroy(this);

        // Each held-button event reads the current first reward, or null once the sequence is
        // empty; nulls are dropped in the next step.
        var rewardCardStream = touchControllerStream
            .Select(a => rewards.Value.FirstOrDefault())
            .ToReadOnlyReactiveProperty();


        var rewardCardInstantiatePushNotNull = rewardCardStream
            .Where(s => s != null)
            .ToReadOnlyReactiveProperty();


        // Registered after the first subscriber, so when an empty sequence arrives its
        // interactable = false is applied last.
        rewards
            .Where(r => r.Count() == 0)
            .Subscribe(a =>
            {
                TouchController.interactable = false;
                ShowContinueButtonWithDelay();
                FingerNode.SetActive(false);
                SuitcaseAnimator.SetTrigger("SuitcaseExit");
            })
            .AddTo(this);

        // Skip is lazy, so each card taken wraps the sequence in one more Skip, and every Count or
        // FirstOrDefault re-enumerates it from the start.
        rewardCardInstantiatePushNotNull
            .Subscribe(a => rewards.Value = rewards.Value.Skip(1))
            .AddTo(this);

        var buildingRewardStream = rewardCardInstantiatePushNotNull
            .Where(r => r.Reward.isBuildingReward())
            .Select(s => (BuildingRewardedSuitcase) s);

        var resourceRewardStream = rewardCardInstantiatePushNotNull
            .Where(r => r.Reward.isResourceReward());

        resourceRewardStream.Subscribe(InstantiateRewardCard).AddTo(this);
        buildingRewardStream.Subscribe(InstantiateBuildingRewardCard).AddTo(this);

        // Updates the counter on every replacement. E.g. 3 rewards show 3, then 2 after the first
        // hold, and so on down to 0.
        rewards
            .Select(r => r.Count())
            .SubscribeToText(ItemsLeft)
            .AddTo(this);
    }

    void ShowContinueButtonWithDelay()
    {
        // Disposed with this component, so the close button is not shown if it is destroyed within
        // the 1.5 s.
        Observable.Return(true)
            .Delay(TimeSpan.FromSeconds(1.5))
            .Subscribe(_ => CloseSequenceButton.SetActive(true)).AddTo(this);
    }

    public void CloseSequenceCompleted()
    {
        uiState.CloseMenus("SuitcaseSequenceFinished");
        ForceEndRollingCurrencies();

        // Lets the next suitcase's first emission set up the visual counters again.
        m_visualTextsSet = false;

        for (var i = 0; i < m_rewardCards.Count; i++)
            m_rewardCards[i].DestroyAndNotify();

        m_rewardCards.Clear();
    }

    void ForceEndRollingCurrencies()
    {
        VisualGemText.ForceEnd();
        VisualLoveText.ForceEnd();
        VisualCoinText.ForceEnd();
    }

    void InstantiateRewardCard(RewardGiven r)
    {
        GameObject card;
        SlerpManager slerp;
        CurrencyRunner vcr;

        switch (r.Reward.Type)
        {
            case RewardType.addToGems:
                card = instantiator.Instantiate(BluePrintGemPrefab);
                slerp = GemSlerp;
                vcr = VisualGemText;
                break;
            case RewardType.multiplyCoins:
                card = instantiator.Instantiate(BluePrintCoinPrefab);
                slerp = CoinSlerp;
                vcr = VisualCoinText;
                break;
            case RewardType.multiplyLove:
                card = instantiator.Instantiate(BluePrintLovePrefab);
                slerp = LoveSlerp;
                vcr = VisualLoveText;
                break;
            default:
                throw new System.SystemException("Unknown Reward: " + r.Reward.Type);
        }

        var resourceManager = card.GetComponent<BlueprintResourceManager>();

        resourceManager.Setup(r, slerp);

        // Passing false keeps the prefab's local position and scale under the content transform
        // rather than its world placement.
        card.transform.SetParent(BluePrintContentTransform, false);
        m_rewardCards.Add(card);

        // The counter starts rolling to the new amount 0.1 s after the card's slerp time, e.g. a 1
        // s slerp rolls at 1.1 s.
        Observable.Return(true)
            .Delay(TimeSpan.FromSeconds(slerp.time + 0.1f))
            .Subscribe(_ => vcr.SetRollResourceText(r)).AddTo(this);
    }

    void InstantiateBuildingRewardCard(BuildingRewardedSuitcase b)
    {
        GameObject card;

        switch (b.Reward.Type)
        {
            case RewardType.BlueprintCommon:
            case RewardType.FirstBlueprintCommon:
                card = instantiator.Instantiate(BluePrintCommonPrefab);
                break;

            case RewardType.BlueprintRare:
            case RewardType.FirstBlueprintRare:
                card = instantiator.Instantiate(BluePrintRarePrefab);
                break;

            case RewardType.BlueprintLegendary:
            case RewardType.FirstBlueprintLegendary:
                card = instantiator.Instantiate(BluePrintLegendaryPrefab);
                break;
            default:
                throw new System.SystemException("Unknown Reward: " + b.Reward.Type);
        }

        var buildingManager = card.GetComponent<BlueprintBuildingManager>();

        buildingManager.Setup(b, buildingTitleKey(b));

        card.transform.SetParent(BluePrintContentTransform, false);
        m_rewardCards.Add(card);
    }

    string buildingTitleKey(RewardGiven suitcase)
    {
        if (suitcase.Reward.isBuildingReward())
        {
            BuildingState state = ((BuildingRewardedSuitcase)suitcase).BuildingState;
            // E.g. a building with id "x" gives the localization key "businessName.x".
            return "businessName." + state.Building.id;
        }
        throw new System.SystemException("Unknown Reward: " + suitcase.Reward.Type);
    }

    void SetupVisualCurrencies(List<RewardGiven> rewards)
    {
        // Only the first reward of each currency type is used, and its Before value shows the
        // amount prior to that reward. Without such a reward, the player's current amount is
        // shown.
        var moneyReward = rewards.Select(r => r)
            .Where(r => r.Reward.Type == RewardType.multiplyCoins)
            .FirstOrDefault();

        var gemReward = rewards.Select(r => r)
            .Where(r => r.Reward.Type == RewardType.addToGems)
            .FirstOrDefault();

        var loveReward = rewards.Select(r => r)
            .Where(r => r.Reward.Type == RewardType.multiplyLove)
            .FirstOrDefault();

        VisualGemText.SetupVisualCurrency(gemReward == null
            ? player.Gems.Value.ToString()
            : gemReward.Before.ToInt().ToString());

        // Coins and love are floored to two decimals before formatting with two places.
        VisualCoinText.SetupVisualCurrency(Big.BigString.ToString((moneyReward == null ? player.Money.Value : moneyReward.Before).Floor(2), 2));

        VisualLoveText.SetupVisualCurrency(Big.BigString.ToString((loveReward == null ? player.Love.Value : loveReward.Before).Floor(2), 2));

        m_visualTextsSet = true;
    }
}
