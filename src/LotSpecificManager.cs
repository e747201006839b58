/*
 * Base for per-lot components: Init looks up the lot's economy runner by id and caches its state
 * and economy. Only then does it call the subclass's bindSubscriptions, so those bindings can use
 * the fields.
 */
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public abstract class LotSpecificManager : MonoBehaviour
{
	[Inject]
	protected GameService gameService;

	[Inject]
	protected Economies economies;

	protected LotState myState;
	protected ReactiveProperty<BuildingEconomy> economy;
	protected LotEconomyRunner economyRunner;

	public void Init(int id)
	{
		economyRunner = gameService.EconomyRunners[id];
		myState = economyRunner.myState;
		economy = economyRunner.Economy;
		bindSubscriptions();
	}

	protected abstract void bindSubscriptions();
}
