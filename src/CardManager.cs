/*
 * Fills an unlocked building card with its localized name, two slider managers, and an icon that
 * follows the building's visual level. Levels map to visual levels through blueprintLevels, and
 * the icon is replaced only when the visual level changes.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;

public class CardManager : MonoBehaviour, ICardManagerCard
{
    [Inject]
    private GameInstantiator instantiator;
    [Inject]
    private LocalizationService localization;
    [Inject]
    private BlueprintLevels blueprintLevels;
    public Text BusinessName;
    public GameObject SliderContainer;
    public GameObject PlatinumSliderContainer;
    public GameObject IconContainer;
    private GameObject m_buildingIcon;

    public void Init(BuildingState state)
    {
        BusinessName.text = localization.Text("businessName." + state.Building.id);
        state.Level.Select(lvl => blueprintLevels.CurrentLevel(lvl).CurrentVisualLevel())
            .DistinctUntilChanged()
            .Subscribe(visualLvl => refreshBuildingVisualState(state, visualLvl))
            .AddTo(this);
        SliderContainer.GetComponent<CardSliderManager>().Init(state);
        PlatinumSliderContainer.GetComponent<CardSliderManager>().Init(state);
    }

    void refreshBuildingVisualState(BuildingState state, int visualLvl)
    {
        // The first call has no icon yet, so it builds one at once.
        if (m_buildingIcon != null)
        {
            Destroy(m_buildingIcon);
            // need to wait 1 frame after destruction to instantiate
            Observable.NextFrame().Subscribe(_ => instantiateBuildingIcon(state, visualLvl)).AddTo(this);
        }
        else instantiateBuildingIcon(state, visualLvl);
    }

    void instantiateBuildingIcon(BuildingState state, int visualLvl)
    {
        // Stores the new icon so the next refresh can destroy it.
        m_buildingIcon = instantiator.Instantiate(StructureUpgradeSequenceManager.IconPath(state.Building, visualLvl));
        m_buildingIcon.transform.SetParent(IconContainer.transform, false);
    }
}
