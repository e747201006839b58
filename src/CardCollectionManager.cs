/*
 * Fills the rarity containers with one card per building state, picking the card prefab by unlock
 * state. For a building still at level 0, it waits for the first positive level. It then builds
 * the unlocked card, puts it at the old card's sibling index and destroys the old card, so the
 * order in the container is kept.
 */
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class CardCollectionManager : MonoBehaviour
{
    [Inject]
    private PlayerData playerData;
    [Inject]
    private GameInstantiator instantiator;
    public GameObject CommonContainer;
    public GameObject RareContainer;
    public GameObject LegendaryContainer;
    public GameObject ZaltatiaButton;

    [PostInject]
    void Init()
    {
        playerData.BuildingStates.ForEach(bs =>
        {
            var card = InitSingle(bs);

            // rebuild card when building is unlocked
            if (bs.Level.Value == 0)
            {
                // Take(1) makes the swap happen once, and TakeUntilDestroy ends the wait if this
                // manager is destroyed first.
                bs.Level.Where(l => l > 0).Take(1).TakeUntilDestroy(this)
                    .Subscribe(a =>
                    {
                        var siblingIndex = card.transform.GetSiblingIndex();
                        var newCard = InitSingle(bs);
                        newCard.transform.SetSiblingIndex(siblingIndex);
                        card.DestroyAndNotify();
                    });
            }
        });
    }

    private GameObject InitSingle(BuildingState bs)
    {
        var path = StructureSelectMenuManager.CardPath(bs);
        var go = instantiator.Instantiate(path);
        // Passing false keeps the prefab's local layout instead of its world position.
        go.transform.SetParent(container(bs.Building.Rarity).transform, false);
        var cardManager = go.GetComponent<ICardManagerCard>();
        // The Zaltatia button is moved under this card; a rebuilt Zaltatia card takes the button
        // with it before the old card is destroyed.
        if (bs.Building.id == "Bsns_Zaltatia_")
        {
            ZaltatiaButton.transform.SetParent(go.transform, false);
            ZaltatiaButton.SetActive(true);
        }
        cardManager.Init(bs);
        return go;
    }

    /// <summary>
    /// Any rarity other than Legendary or Rare, Common included, goes to CommonContainer.
    /// </summary>
    private GameObject container(BuildingRarity rarity)
    {
        switch (rarity)
        {
            case BuildingRarity.Legendary:
                return LegendaryContainer;
            case BuildingRarity.Rare:
                return RareContainer;
            default:
                return CommonContainer;
        }
    }
}
