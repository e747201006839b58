/*
 * Builds two reactive values for replacing a building on a lot: the love the replacement would
 * gain and its price. Both properties stay null until Init runs, and Init returns the same
 * instance so the call can be chained.
 */
using System.Linq;
using Big;
using UniRx;
using Zenject;


public class BuildingReplacingInfo
{
	[Inject] Economies economies;
	[Inject] PlayerUpgrades upgrades;
	[Inject] GameService game;
	[Inject] GameSettings gameSettings;
	[Inject] PlayerData playerData;
	[Inject] FacebookService facebook;

	public ReadOnlyReactiveProperty<BigDouble> LoveGained;
	public ReadOnlyReactiveProperty<BigDouble> Price;

	public BuildingReplacingInfo Init(BuildingState state, LotEconomyRunner oldRunner)
	{

		var building = state.Building;

		var replacingEconomy = economies.BuildingEconomies.First(e => e.economyID == building.economyID);

		// While the level is 0 the gain is 0. Otherwise it follows the old runner's earned
		// prestige points minus lifetime love, floored at 0. For example, 120 earned against 150
		// lifetime gives 0.
		LoveGained = state.Level.Select(l=>l==0)
		.DistinctUntilChanged()
		.Select(isLocked => { 
			if(isLocked){
				return Observable.Return((BigDouble)0);
			}else{
				return oldRunner.EarnedPrestigePoints;
			}
		})
		.Switch()
		.CombineLatest(state.LifetimeLove.AsObservable(),(love,lifetime)=>
		{
			return BigDouble.Max(0,love - lifetime);
		})
		.ToReadOnlyReactiveProperty();

		Price = oldRunner.myState.UpgradeCostMultiplier.Select(upgradeMultiplier => {
			return replacingEconomy.structureCost * upgradeMultiplier;
		})
		.ToReadOnlyReactiveProperty();

		return this;
	}
}
