/*
 * Fills a locked building card with localized text only: the building name from its id and a
 * rarity label keyed by the Rarity value's name.
 */
using UnityEngine;
using Zenject;
using UnityEngine.UI;

public class CardManagerLocked : MonoBehaviour, ICardManagerCard
{
    [Inject]
    private GameInstantiator instantiator;
    [Inject]
    private LocalizationService localization;
    public Text BusinessName;
    public GameObject IconContainer;
    public Text Rarity;

    public void Init(BuildingState state)
    {
        var building = state.Building;
        BusinessName.text = localization.Text("businessName." + building.id);
        Rarity.text = localization.Text("Building.Rarity." + building.Rarity);
    }
}
