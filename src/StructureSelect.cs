/*
 * Drives the structure-replacement picker for a lot. StructureSelectInfo starts from the lot's
 * current building and derives the player's other buildings of the same category, a replacement
 * info for each, how many are above level zero, and the highest love gain. StructureSelectManager
 * shows the picker only while those streams allow it, and opens the replace menu on click.
 */
using System;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;
using Big;
using System.Linq;

public class StructureSelectManager : LotSpecificManager
{
    [Inject]
    UIState uiState;

    [Inject]
    PlayerData playerData;

    public Button MenuButton;
    public Text MaximumLove;

    StructureSelectInfo info;

    protected override void bindSubscriptions()
    {
        // info must be set before bindEnabled, which subscribes to its streams.
        info = gameService.StructureSelectInfos[myState.BlockSpot];
        bindEnabled();
    }

    void bindEnabled()
    {
        uiState.MenuOpen.Select(m => m == Menu.StructureSelect)
            .And(myState.Active)
            .And(info.AvailableBuildings.Select(count => count > 0))
            .SubscribeToActive(gameObject)
            .AddTo(this);

        MenuButton.OnClickAsObservable().Subscribe(_ =>
        {
            // Force-notify makes listeners react even when the same lot is chosen again.
            uiState.BuildingToBeReplaced.SetValueAndForceNotify(myState);
            uiState.MenuOpen.Value = Menu.ReplaceStructures;
        }).AddTo(this);

        info.MaxLove.Select(love => love.ToString(2))
            .SubscribeToText(MaximumLove)
            .AddTo(this);
    }
}

public class StructureSelectInfo
{
    [Inject]
    PlayerData playerData;

    [Inject]
    DiContainer Container;

    [Inject] GameSettings gameSettings;

    public ReadOnlyReactiveProperty<List<BuildingReplacingInfo>> ReplaceableInfos;
    public IObservable<BigDouble> MaxLove;
    public IObservable<int> AvailableBuildings;

    public StructureSelectInfo Init(LotState lotState, LotEconomyRunner economyRunner)
    {
        // Where is deferred, so the held value re-filters playerData.BuildingStates each time it
        // is enumerated.
        var compatibleBuildings = lotState.Building.Select(existingBuilding => playerData.BuildingStates
            .Where(b => b.Building.category == existingBuilding.category && b.Building.id != existingBuilding.id))
            .ToReadOnlyReactiveProperty();
        ReplaceableInfos = compatibleBuildings.Select(compatible =>
            compatible.Select(b => Container.Instantiate<BuildingReplacingInfo>().Init(b, economyRunner)).ToList())
            .ToReadOnlyReactiveProperty();
        AvailableBuildings = compatibleBuildings.Select(compatible =>
          compatible.Select(s => s.Level.Select(l => l > 0)).CombineLatest().Select(actives => actives.Where(a => a).Count())
          ).Switch();
        MaxLove = ReplaceableInfos.Select(infos => infos.Select(i => i.LoveGained.AsObservable()).CombineLatest()).Switch().Select(loves => loves.Max());
        return this;
    }

}
