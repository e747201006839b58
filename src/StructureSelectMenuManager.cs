/*
 * Drives the replace-structures menu, which is active only while that menu is open. When the lot
 * to be replaced changes, it shows that lot's building as a card. It lists every other building of
 * the same category as a selectable card, unlocked ones first and each group ordered by structure
 * cost, plus a count of unlocked against total. Switch follows only the latest lot's building, so
 * the list also updates when that lot's building changes.
 */
using System;
using Big;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class StructureSelectMenuManager : MonoBehaviour
{
    [Inject]
    private UIState uiState;
    [Inject]
    private LocalizationService localization;
    [Inject]
    private PlayerData playerData;
    [Inject]
    private GameInstantiator instantiator;
    [Inject]
    private GameService gameService;
    [Inject]
    private Economies economies;
    public GameObject BusinessInventory;
    public Text UnlockedAmount;
    public GameObject ReplacingCardContainer;

    [PostInject]
    void Init()
    {
        var replacingLot = uiState.BuildingToBeReplaced.ToReadOnlyReactiveProperty();
        IObservable<Building> existingBuildings = uiState.BuildingToBeReplaced
            .Select(s => s.Building.AsObservable())
            .Switch();

        // only active during replacingStructures
        uiState.MenuOpen.Select(m => m == Menu.ReplaceStructures)
            .SubscribeToActive(gameObject)
            .AddTo(this);

        // The card is rebuilt only when the lot itself changes, and it reads the lot's building at
        // that moment.
        replacingLot.Select(ls => playerData.BuildingStates.Find(bs => bs.Building == ls.Building.Value))
            .Subscribe(bs =>
            {
                ReplacingCardContainer.DestroyAndNotifyChildren();
                var path = CardPath(bs);
                var go = instantiator.Instantiate(path);
                go.transform.SetParent(ReplacingCardContainer.transform, false);
                var cardManager = go.GetComponent<CardManager>();
                cardManager.Init(bs);
            })
            .AddTo(this);

        var cardLists = existingBuildings
            .Select(existingBuilding => playerData.BuildingStates
                .Where(b => b.Building.category == existingBuilding.category && b.Building.id != existingBuilding.id)
                .OrderBy(c => orderCards(c))
                .ToList()
            ).ToReadOnlyReactiveProperty();

        cardLists.Subscribe(cards =>
        {
            BusinessInventory.DestroyAndNotifyChildren();
            cards.ForEach(b => InitSingle(b, replacingLot.Value));
        })
        .AddTo(this);

        cardLists
            .Select(cards => localization.Text("Cards.Unlocked.Amount", cards.Count(c => c.Level.Value > 0), cards.Count))
            .SubscribeToText(UnlockedAmount)
            .AddTo(this);
    }

    BigDouble orderCards(BuildingState s)
    {
        var economy = economies.BuildingEconomies.First(e => e.economyID == s.Building.economyID);

        // Locked cards get a far larger exponent than unlocked ones, which pushes them after the
        // unlocked cards; within a group, a cheaper structure cost sorts first.
        var weight = s.Level.Value != 0 ? BigDouble.create(1, 1) : BigDouble.create(1, 1000);
        return weight * economy.structureCost ;
    }


    public static string CardPath(BuildingState state)
    {
        // Level 0 means locked and gives StructuresUI/CardLocked; otherwise the rarity name is
        // used, for example StructuresUI/CardRare.
        var type = state.Level.Value != 0 ? state.Building.Rarity.ToString() : "Locked";
        return "StructuresUI/Card" + type;
    }

    private void InitSingle(BuildingState state, LotState lotState)
    {
        var type = state.Level.Value != 0 ? state.Building.Rarity.ToString() : "Locked";
        // Uses the StructureCard prefabs, which implement ICardManager and also receive the lot
        // being replaced, unlike the collection cards built from CardPath.
        var path = "StructuresUI/StructureCard" + type;
        var go = instantiator.Instantiate(path);
        go.transform.SetParent(BusinessInventory.transform, false);
        var cardManager = go.GetComponent<ICardManager>();
        cardManager.Init(state, lotState);
    }
}
