/*
 * Rebuilds lot and building state lists from saved JSON, filling gaps from the economy data. Each
 * loader parses the saved entries and drops those whose building id no longer resolves. It then
 * creates a default state for each spot or building that has no saved entry. Defaults are
 * materialized before the town hall edits so those edits stay on the returned objects, and saved
 * entries come first in each result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using Zenject;
using static JSONExtracting;

public class BuildingStateLoader
{

    [Inject] private Economies economies;

    // LOT STATE

    public List<LotState> LoadLotStates(JSONObject json)
    {
        // Deferred query: every later enumeration of actives re-parses the JSON and builds fresh
        // state objects, including each FirstOrDefault probe in the filters below.
        // A saved lot whose building the data no longer holds is left out, so its spot gets the
        // default lot.
        var actives = json.list.Select(bs => parseLotState(bs)).Where(l => l.Building.Value != null); // save data
        // A spot counts as saved only when some active lot has the same BlockSpot id; otherwise it
        // gets a fresh lot holding that spot's defaultBuilding.
        var defaults = economies.BuildingSpots.Where(b => actives.FirstOrDefault(a => a.BlockSpot == b.id) == null) // load data
                                                .Select(b => new LotState()
                                                {
                                                    BlockSpot = b.id,
                                                    Building = new ReactiveProperty<Building>(building(b.defaultBuilding))
                                                });

        // Materialize before editing, because the deferred Select would create new LotState
        // objects on the next enumeration and the town hall changes would be lost.
        var result = defaults.ToList();
        enableTownHallByDefault(result);
        // Enumerating actives again re-parses the JSON, so the saved lots returned here are new
        // objects.
        return actives.Concat(result).ToList();
    }

    public List<BuildingState> LoadBuildingStates(JSONObject json)
    { 
        // A saved entry whose building id is not found in Economies is left out.
        var actives = json.list.Select(bs => parseBuildingState(bs)).Where(bs => bs.Building != null); // save data

        // Matches on Building.id.
        var defaults = economies.Buildings.Where(b => actives.FirstOrDefault(a => a.Building.id == b.id) == null)// load data
                                            .Select(b => new BuildingState() { Building = b });

        var result = defaults.ToList();
        enableDefaultTownHallBuilding(result); // for old players
        return actives.Concat(result).ToList();
    }

    private void enableTownHallByDefault(IEnumerable<LotState> defaults)
    {
        // Only a default town hall lot is changed, so a saved one keeps its values; the default
        // one starts built at construction level 1 with accumulated profit 1.
        defaults.Where(isTownHall).DoEach(b => { b.ConstructionLevel.Value = 1; b.AccumulatedProfit.Value = 1; });
    }

    private void enableDefaultTownHallBuilding(IEnumerable<BuildingState> defaults)
    {
        var townHall = townHallSpot();
        var defaultTownHall = economies.Buildings.Find(b => b.id == townHall.defaultBuilding);
        // Sets level 1 on the default state whose building is the town hall spot's default
        // building; saved states are not in this list.
        defaults.Where(bs => bs.Building == defaultTownHall).DoEach(bs => bs.Level.Value = 1);
    }

    private bool isTownHall(LotState state)
    {
        var townHall = townHallSpot();
        return townHall.id == state.BlockSpot;
    }

    private BuildingSpot townHallSpot()
    {
        return economies.BuildingSpots.Find(spot => spot.category == BuildingCategory.TownHall);
    }

    /// <summary>
    /// Fills the given state or a new one. A missing optional key falls back to 0, except Started,
    /// which falls back to -1, and UpgradeCostMultiplier, which falls back to 1. BlockSpot,
    /// Building and PrestigesDone use the toError fallback instead.
    /// </summary>
    public LotState parseLotState(JSONObject json, LotState state = null)
    {
        state = state == null ? new LotState() : state;
        state.BlockSpot = json.asInt("BlockSpot", toError<int>(json));
        state.GenerationEarnings.Value = json.asBigDouble("GenerationEarnings", () => 0);
        state.Building.Value = json.asCustom("Building", f => building(f.str), toError<Building>(json));
        state.Started.Value = json.asLong("Started", () => -1);
        state.AccumulatedProfit.Value = json.asBigDouble("AccumulatedProfit", () => 0);
        state.ConstructionLevel.Value = json.asLong("ConstructionLevel", () => 0);
        state.PowerLevel.Value = json.asLong("PowerLevel", () => 0);
        state.UpgradeCostMultiplier.Value = json.asBigDouble("UpgradeCostMultiplier", () => 1);
        state.PrestigesDone = json.asLong("PrestigesDone", toError<long>(json));
        return state;
    }

    public BuildingState parseBuildingState(JSONObject json, BuildingState state = null)
    {
        state = state == null ? new BuildingState() : state;
        state.Building = json.asCustom("Building", f => building(f.str), toError<Building>(json));
        state.Level.Value = json.asInt("Level", () => 0);
        state.LifetimeLove.Value = json.asBigDouble("LifetimeLove", () => 0);
        state.InfoSeen.Value = json.asInt("InfoSeen", () => 0);
        return state;
    }

    private Building building(string id)
    {
        return economies.Buildings.Find(s => s.id == id);
    }

}


namespace Big
{
    [Serializable]
    public class BigDoubleReactiveProperty : ReactiveProperty<BigDouble>
    {
        public BigDoubleReactiveProperty(BigDouble initial) : base(initial) { }
    }
}
