/*
 * Plays a structure reveal whenever a building is unlocked or found in a suitcase: both sources
 * feed SetupSequence, which spawns the building's current visual under BuildingNode and shows this
 * object, while a matching localized message fills BusinessFoundText. SequenceComplete must be
 * called from outside to hide it, clear ShowingSequence and apply DestroyAndNotifyChildren to
 * BuildingNode.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;
using System;

public class StructureIntroSequenceManager : MonoBehaviour
{
	[Inject]
	GameInstantiator instantiator;

	[Inject]
	LocalizationService localization;

	[Inject]
	SuitcaseRunner sRunner;

	[Inject]
	BlueprintLevels blueprintlevels;

	[Inject]
	GameService gameService;

	[Inject]
	UIState uiState;

	public GameObject BuildingNode;
	public Text BusinessFoundText;

	[PostInject]
	void Init()
	{
        //Open Structure Sequence for Unlock
        var unlockEvent = Observable.Merge(
            gameService.EconomyRunners.Values.Select(runner => 
                runner.myState.Active.Skip(1).Where(a => a).Select(_ => runner.BuildingState.Value)));

        //Open Structure Sequence for Found Suitcase
        var foundEvent = sRunner.NewBuildingFound
            .Select(reward => reward.BuildingState);

        //Then open
        foundEvent.Subscribe(state => SetupSequence(state))
            .AddTo(this);
        
        unlockEvent.Subscribe(state => SetupSequence(state))
            .AddTo(this);
                
        // An unlock while the empty-sequence popup is open also closes that popup.
        unlockEvent.Where(_ => uiState.MenuOpen.Value == Menu.EmptySequencePopup)
                .Subscribe(_ => uiState.MenuOpen.Value = Menu.None)
                .AddTo(this);

        unlockEvent.Select(state => localization.Text("business.Found", localization.Text("businessName." + state.Building.id)))
				.SubscribeToText(BusinessFoundText)
				.AddTo(this);
        
        foundEvent.Select(state => localization.Text("business.CardFound", localization.Text("businessName." + state.Building.id)))
            .SubscribeToText(BusinessFoundText)
            .AddTo(this);
        
	}

	void SetupSequence(BuildingState state)
	{
		sRunner.ShowingSequence.Value = true;
		var building = state.Building;
		var level = state.Level.Value;
		// The building's level picks the blueprint level, whose visual level selects the icon
		// prefab path.
		var currentLevelInfo = blueprintlevels.CurrentLevel(level);
		var visualLevel = currentLevelInfo.CurrentVisualLevel();

		var iconpath = StructureUpgradeSequenceManager.IconPath(building, visualLevel);
		var structureInstance = instantiator.Instantiate(iconpath);
		structureInstance.transform.SetParent(BuildingNode.transform, false);
		this.gameObject.SetActive(true);
	}

	public void SequenceComplete()
	{
		sRunner.ShowingSequence.Value = false;
		this.gameObject.SetActive(false);
		BuildingNode.DestroyAndNotifyChildren();
	}
}
