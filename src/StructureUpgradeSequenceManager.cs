/*
 * Shows the upgrade popup when the suitcase runner finds a building upgrade below platinum level.
 * It places icons for the previous and current visual level and fills in the title and multiplier
 * texts. ShowingSequence stays true from the popup's start until SequenceComplete hides the popup
 * and clears the icons.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class StructureUpgradeSequenceManager : MonoBehaviour
{
	[Inject]
	private GameInstantiator instantiator;

	[Inject]
	private LocalizationService localization;

	[Inject]
	private BlueprintLevels blueprintlevels;

	[Inject]
	private SuitcaseRunner sRunner;

	public GameObject OldBuildingNode;
	public GameObject NewBuildingNode;
	public Text UpgradeValue;
	public Text BusinessUpgradedText;

	[PostInject]
	void Init()
	{
		// Each of the three subscriptions below subscribes to this chain separately, so the
		// platinum check runs once per subscriber for every upgrade.
		var sequences =
		    sRunner.BuildingUpgradeFound
				.Where(p => !blueprintlevels.CurrentLevel(p.BuildingState.Level.Value).isPlatinumLevel())
			   .Select(current => current.BuildingState);
		sequences.Subscribe(state =>
		{
			sRunner.ShowingSequence.Value = true;
			Building building = state.Building;
			int level = state.Level.Value;

			GameObject oldBuilding = instantiator.Instantiate(
			                             IconPath(building, blueprintlevels.CurrentLevel(level).PreviousVisualLevel()));
			oldBuilding.transform.SetParent(OldBuildingNode.transform, false);

			GameObject newBuilding = instantiator.Instantiate(
			                             IconPath(building, blueprintlevels.CurrentLevel(level).CurrentVisualLevel()));
			newBuilding.transform.SetParent(NewBuildingNode.transform, false);

			gameObject.SetActive(true);
		}).AddTo(this);

		sequences
				.Select(state => localization.Text("business.Upgraded.Title",
                                                   localization.Text("businessName." + state.Building.id)))
				.SubscribeToText(BusinessUpgradedText)
				.AddTo(this);


		sequences
				.Select(state => blueprintlevels.CurrentLevel(state.Level.Value).ProfitMultiplier)
				.Select(multiplier => localization.Text("business.Upgraded.Value", multiplier))
				.SubscribeToText(UpgradeValue)
				.AddTo(this);
	}

	public static string IconPath(Building building, int level)
	{
		// Example: category 1, id X and level 2 give
		// StructuresUI/StructureIcons/Category1/X/XLvl2.
		return "StructuresUI/StructureIcons/Category" + building.category + "/" + building.id + "/" + building.id + "Lvl" + level;
	}

	public void SequenceComplete()
	{
		sRunner.ShowingSequence.Value = false;
		gameObject.SetActive(false);
		// Icons stay under both nodes until this runs, so a sequence that starts earlier adds to
		// the old icons.
		OldBuildingNode.DestroyAndNotifyChildren();
		NewBuildingNode.DestroyAndNotifyChildren();
	}
}
