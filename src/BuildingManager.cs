/*
 * Keeps a lot's building model in step with its state. It spawns a model for each visual level
 * while the lot is active, destroys the model that Previous reports, and plays construction,
 * demolition and swipe effects. Animation triggers go to whichever model is current, because the
 * animator property is derived from house.
 */
using System;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(Animator))]
public class BuildingManager : LotSpecificManager
{
	[Inject]
	protected GameInstantiator instantiator;

	[Inject]
	private UIState uiState;

	private ReactiveProperty<Animator> animator;

	/// <summary>
	/// Starts with no value, so the derived animator property is also empty until the first model
	/// is spawned.
	/// </summary>
	private ReactiveProperty<GameObject> house = Observable.Never<GameObject>().ToReactiveProperty();
	public GameObject DemolishParticles;
	public GameObject ConstructParticles;
	public float ParticleLifeTime = 1f;

	private void bindHouseCreating()
	{
		// Instantiates a new house every time the visual level changes while the lot is active;
		// Switch keeps one level subscription however often the lot turns active.
		myState.Active.Where(a => a)
		       .Select(_ => economyRunner.currentVisualLevel).Switch()
		       .Subscribe(l => addBuilding(l))
		       .AddTo(this);
	}

	private void addBuilding(int level)
	{
		Building building = myState.Building.Value;
		// Example: category 2, id X and level 3 load the resource Structures/Category2/X/XLvl3.
		var newBuilding = instantiator.Instantiate("Structures" +
                                                   "/Category" + building.category +
                                                   "/" + building.id + "/" + building.id +
                                                   "Lvl" + level);
		// Passing false keeps the prefab's local position, rotation and scale under this lot.
		newBuilding.transform.SetParent(transform, false);
		house.Value = newBuilding;
		newBuilding.transform.parent.gameObject.SetActive(true);
	}

	protected override void bindSubscriptions()
	{
		bindHouseCreating();

		bindAnimations();

		house.Previous().Subscribe(h =>
		{
			Destroy(h);
			showParticles(ConstructParticles);
		}).AddTo(this);

		// Passes only replacements of this lot's state. TakeUntilDestroy also ends the Demolish
		// trigger subscription below, which has no AddTo.
		var willDemolish = uiState.BuildingReplaced.Where(s => s == myState).TakeUntilDestroy(this);
		willDemolish.Subscribe(_ => showParticles(DemolishParticles)).AddTo(this);

		willDemolish
			.Select(b => animator.Value)
			.Subscribe(a => a.SetTrigger("Demolish"));
	}

	private void showParticles(GameObject particles)
	{
		particles.SetActive(true);
		particles.transform.SetParent(gameObject.transform, false);

		Observable.Timer(TimeSpan.FromSeconds(ParticleLifeTime)).Subscribe(_ =>
			particles.SetActive(false)).AddTo(this);
	}

	private void bindAnimations()
	{
		animator = house.Select(h => h.GetComponent<Animator>()).ToReactiveProperty();

		economyRunner.MoneyCollects.Subscribe(_ =>
		{
			animator.Value.SetTrigger("Swipe");
		}).AddTo(this);
	}
}
