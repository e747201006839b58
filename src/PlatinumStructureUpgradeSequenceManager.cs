/*
 * Plays the upgrade sequence when a suitcase upgrade takes a building to a platinum level. Each
 * such event sets ShowingSequence, places the icon of the building's previous visual level under
 * BuildingNode, fills in the texts and shows this object. SequenceComplete undoes all of this.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PlatinumStructureUpgradeSequenceManager : MonoBehaviour
{
    [Inject] GameInstantiator instantiator;

    [Inject] LocalizationService localization;
    [Inject] BlueprintLevels blueprintlevels;
    [Inject] SuitcaseRunner sRunner;

    public GameObject BuildingNode;

    public Text UpgradeValue;
    public Text PlatinumLevelText;
    public Text BusinessUpgradedText;
    public Text PlatinumLevel;

    [PostInject]
    void Init()
    {
        // Every subscription below runs this filter and projection again for each event, so all of
        // them see the same building state.
        var upgradeStream = sRunner.BuildingUpgradeFound
                             .Where(p => blueprintlevels.CurrentLevel(p.BuildingState.Level.Value).isPlatinumLevel())
                             .Select(current => current.BuildingState);

        upgradeStream.Subscribe(state =>
        {
            sRunner.ShowingSequence.Value = true;

            var building = state.Building;
            var newLevel = state.Level.Value;

            // The previous visual level is used, so the icon shows the building as it was before
            // the upgrade.
            var buildingBlueprint = instantiator.Instantiate(StructureUpgradeSequenceManager.IconPath(building, blueprintlevels.CurrentLevel(newLevel).PreviousVisualLevel()));

            buildingBlueprint.transform.SetParent(BuildingNode.transform, false);

            gameObject.SetActive(true);
        }).AddTo(this);

        upgradeStream
            .Select(state => localization.Text($"businessName.{state.Building.id}"))
            .SubscribeToText(BusinessUpgradedText)
            .AddTo(this);

        upgradeStream
            .Select(state => blueprintlevels.CurrentLevel(state.Level.Value).ProfitMultiplier)
            .Select(multiplier => localization.Text("business.Upgraded.Value", multiplier))
            .SubscribeToText(UpgradeValue)
            .AddTo(this);

        var platinumLevel = upgradeStream
                                .Select(u => blueprintlevels.CurrentLevel(u.Level.Value).PlatinumLevel())
                                .TakeUntilDestroy(this);

        
        platinumLevel.SubscribeToText(PlatinumLevel);

        platinumLevel
            .Select(l => localization.Text("Platinum.Level.Sequence.Text", l))
            .SubscribeToText(PlatinumLevelText);


    }

    public void SequenceComplete()
    {
        sRunner.ShowingSequence.Value = false;
        gameObject.SetActive(false);

        // Removes the instantiated icon so the next sequence starts with an empty node.
        BuildingNode.DestroyAndNotifyChildren();

    }
}
