/*
 * Fills a locked building card's labels with localized text chosen by the building's rarity and
 * id.
 */
using Big;

using UniRx;
using UnityEngine;
using Zenject;
using UnityEngine.UI;

public class LockedCardManager : MonoBehaviour, ICardManager
{
    [Inject]
    private PlayerData playerData;
    [Inject]
    private UIState uiState;
    [Inject]
    private BuildingStateLoader buildingStateLoader;
    [Inject]
    private GameService gameService;
	[Inject]
	private Economies economies;
	[Inject]
	private PlayerUpgrades upgrades;
	[Inject]
	private GameInstantiator instantiator;
	[Inject]
	private LocalizationService localization;
	[Inject("Root")]
	private GameObject root;
	
	public Text BusinessName;
	public Text Rarity;
    
    public void Init(BuildingState state, LotState lotState)
    {
		var building = state.Building;

		// The keys take the form Building.Rarity.<rarity> and businessName.<id>, built from the
		// building held in state.
		Rarity.text = this.localization.Text("Building.Rarity." + building.Rarity);
		BusinessName.text = this.localization.Text("businessName." + building.id);
    }
}
