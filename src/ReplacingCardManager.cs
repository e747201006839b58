/*
 * Drives a card that offers to replace the building on a lot with another building. Init binds
 * price and love-gain texts to a BuildingReplacingInfo. It enables the replace button only while
 * money covers the price, and rebuilds the icon when the visual level changes. A button press runs
 * replaceBuilding: it closes menus, announces the replacement and rolls the love counter. Two
 * seconds later it pays with gold and rewrites the lot's state with one more prestige. Init must
 * run before replaceBuilding, which reads info.
 */
using Zenject;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class ReplacingCardManager : MonoBehaviour, ICardManager {

    [Inject] private PlayerData playerData;
    [Inject] private UIState uiState;
    [Inject] private BuildingStateLoader buildingStateLoader;
    [Inject] private GameService gameService;
    [Inject] private Economies economies;
    [Inject] private PlayerUpgrades upgrades;
    [Inject] private GameInstantiator instantiator;
    [Inject] private LocalizationService localization;
    [Inject("Root")] private GameObject root;
    [Inject] private BlueprintLevels blueprintLevels;
	[Inject] private DiContainer Container;

    public Text BusinessName;
    public Text LoveGained;
    public Text Price;

    public Button ReplaceButton;
    public GameObject BuyButton;
    public GameObject SliderContainer;
    public GameObject PlatinumSliderContainer;

    public GameObject IconContainer;

    private LotState ToBeReplaced;
    private BuildingReplacingInfo info;
    private ReactiveProperty<BigDouble> upgradeCostMultiplier;
    GameObject m_buildingIcon;

   
    public void Init(BuildingState state, LotState toBeReplaced) {
        ToBeReplaced = toBeReplaced;
        var building = state.Building;

		// Created through the DI container so its own dependencies are injected, and tied to the
		// economy runner at the lot's BlockSpot.
		info = Container.Instantiate<BuildingReplacingInfo>().Init(state, gameService.EconomyRunners[toBeReplaced.BlockSpot]);
        
        
		info.Price.Select(p => BigString.ToString(p, 2)).SubscribeToText(Price).AddTo(this);
        // The interactable flag is set only when affordability flips; with a price of 100 and
        // money going 90, 95, 120, the button gets false and then true.
        info.Price.CombineLatest(playerData.Money, (p, m ) => p <= m).DistinctUntilChanged().SubscribeToInteractable(ReplaceButton).AddTo(this);

        BusinessName.text = localization.Text("businessName." + building.id);

        ReplaceButton.OnClickAsObservable().Subscribe(a => replaceBuilding(building)).AddTo(this);

		info.LoveGained.Select(l=>BigString.ToString(l,2)).SubscribeToText(LoveGained).AddTo(this);

		// Nothing in this class changes this value afterwards, so the rebuilt lot in
		// replaceBuilding carries a multiplier of 1.
		upgradeCostMultiplier = new ReactiveProperty<BigDouble>(1);


        // Several levels can map to one visual level, so the icon is rebuilt only when the visual
        // level itself changes.
        state.Level.Select(lvl => BluePrintLevelExt.CurrentVisualLevel(blueprintLevels.CurrentLevel(lvl)))
                        .DistinctUntilChanged().Subscribe(visualLvl => refreshBuildingVisualState(state, visualLvl)).AddTo(this);

        SliderContainer.GetComponent<CardSliderManager>().Init(state,null,null,null);
        PlatinumSliderContainer.GetComponent<CardSliderManager>().Init(state, null, null, null);
    }

    
    private void refreshBuildingVisualState(BuildingState state, int visualLvl) {

        if (m_buildingIcon != null)
        {
            // Destroy takes effect at the end of the frame, so the replacement icon is created on
            // the next frame instead of right away.
            UnityEngine.Object.Destroy(m_buildingIcon);
            Observable.NextFrame().Subscribe(a => instantiateBuildingIcon(state, visualLvl)).AddTo(this);
        }
        else instantiateBuildingIcon(state, visualLvl);
    }
    
    private void instantiateBuildingIcon(BuildingState state, int visualLvl)
    {
        m_buildingIcon = instantiator.Instantiate(StructureUpgradeSequenceManager.IconPath(state.Building, visualLvl));
        m_buildingIcon.transform.SetParent(IconContainer.transform, false);
    }

    public void replaceBuilding(Building building) {

        uiState.CloseMenus("replacingBuilding");
        uiState.MenuOpen.Value = Menu.EmptySequencePopup;
        // The lot comes from uiState.BuildingToBeReplaced, not from the ToBeReplaced field set in
        // Init.
        var state = uiState.BuildingToBeReplaced.Value;
        // Looked up before the lot is rewritten, so it matches the building still standing there;
        // the love gain is credited to it later.
        var oldBuildingState = playerData.BuildingStates.Find(bs => bs.Building == state.Building.Value);
        uiState.BuildingReplaced.OnNext(state);
        
        // Read once at click time, so the HUD roll and the delayed payout use the same amount.
        var loveGained = info.LoveGained.Value;
        RollLoveinCurrencyHUD(loveGained);
        // Tied to root rather than this card, so destroying the card does not cancel the delayed
        // purchase.
        Observable.Timer(TimeSpan.FromSeconds(2)).Subscribe(a =>{
            // The price is read when the timer fires, two seconds after the click.
            gameService.BuyWithGold(info.Price.Value, () => {
                gameService.AddFundsLove(loveGained);
                oldBuildingState.LifetimeLove.Value += loveGained;

                var builtState = new LotState() {
                    BlockSpot = state.BlockSpot,
                    Building = new ReactiveProperty<Building>(building),
                    UpgradeCostMultiplier = new BigDoubleReactiveProperty(upgradeCostMultiplier.Value),
                    PrestigesDone = state.PrestigesDone + 1,
                };
                // The new lot is serialized and passed with the current state to the loader;
                // PrestigesDone goes up by one, so 2 becomes 3.
                buildingStateLoader.parseLotState(builtState.toJSON(), state);
                // Construction on the rebuilt lot restarts at level 1.
                state.ConstructionLevel.Value = 1;
            });
		}).AddTo(root);
    }

    /// <summary>
    /// Sends the HUD a love reward with before and after values; with love 50 and a gain of 20,
    /// Before is 50 and After is 70.
    /// </summary>
    private void RollLoveinCurrencyHUD(BigDouble loveGained) {
        ResourceRewardGiven Reward = new ResourceRewardGiven();
        Reward.Reward = new Reward();
        Reward.Reward.Type = RewardType.multiplyLove;
        Reward.Before = playerData.Love.Value;
        Reward.After = playerData.Love.Value + loveGained;
        uiState.PrestigeHearts.OnNext(Reward);
    }
}
