/*
 * Builds the gem booster shop and one rotating gem-shop offer from the configured boosters, and
 * carries purchases between them. GemBoosterManager.Init creates a shop item for every entry in
 * Economy.GemBoosters. It then places one randomly chosen booster in the gem shop.
 * GemBoosterService.GemBoosterPurchased is the shared channel: shop items push the purchased
 * reward into it, and the manager reacts by swapping in a new random gem-shop booster.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;

public class GemBoosterService
{
    /// <summary>
    /// Built from a source that never emits, so the property gets values only when purchasers set
    /// them, as GemBoosterShopItem does with SetValueAndForceNotify.
    /// </summary>
    public ReactiveProperty<Reward> GemBoosterPurchased = Observable.Never<Reward>().ToReactiveProperty();
}

public class GemBoosterManager : MonoBehaviour
{

    [Inject]
    private Economies Economy;

    [Inject]
    private GameInstantiator instantiator;

    [Inject]
    private GemBoosterService gemBoosterService;

    public GameObject AddToHoursItem;
    public GameObject AddToDaysItem;
    public GameObject GlobalMultiplierItem;

    public Transform GemBoosterShopTransform;
    public Transform GemShopContentTransform;

    /// <summary>
    /// The single booster currently shown in the gem shop, kept so it can be destroyed before a
    /// replacement is made.
    /// </summary>
    private GameObject GemShopItem;
    private System.Random random = new System.Random();

    [PostInject]
    void Init()
    {
        foreach (GemBooster boost in Economy.GemBoosters)
        {
            InstantiateBooster(boost, GemBoosterShopTransform);
        }
        MakeRandomBoosterForGemShop();
        gemBoosterService.GemBoosterPurchased
            .Subscribe(_ => MakeRandomBoosterForGemShop())
            .AddTo(this);
    }

    /// <summary>
    /// Picks the prefab by reward type, and any unlisted type falls back to the hours prefab. It
    /// hands the booster to the item's GemBoosterShopItem before parenting, so the data is there
    /// before that component's Start reads it.
    /// </summary>
    private GameObject InstantiateBooster(GemBooster b, Transform parent)
    {
        GameObject item;
        switch (b.Reward.Type)
        {
            case RewardType.addToHours:
                item = instantiator.Instantiate(AddToHoursItem);
                break;
            case RewardType.addToDays:
                item = instantiator.Instantiate(AddToDaysItem);
                break;
            case RewardType.multiplyGlobal:
                item = instantiator.Instantiate(GlobalMultiplierItem);
                break;
            default:
                item = instantiator.Instantiate(AddToHoursItem);
                break;
        }
        item.GetComponent<GemBoosterShopItem>().SetupBooster(b);
        // Passing false keeps the prefab's local layout instead of preserving its world position,
        // which suits UI parents.
        item.transform.SetParent(parent, false);
        return item;
    }

    /// <summary>
    /// Expects at least one configured booster: with an empty list Next(0, 0) returns 0 and the
    /// index throws. Unity defers Destroy to the end of the frame, so for that frame the old and
    /// new items exist together.
    /// </summary>
    private void MakeRandomBoosterForGemShop()
    {
        if (GemShopItem != null) Destroy(GemShopItem);
        int i = random.Next(0, Economy.GemBoosters.Count);
        GemShopItem = InstantiateBooster(Economy.GemBoosters[i], GemShopContentTransform);
    }

}

[Serializable]
public class GemBooster
{
    public Reward Reward;
    public string Temp;
    /// <summary>
    /// Cost in gems, compared against Player.Gems when the buy button is clicked.
    /// </summary>
    public long Price;
    public string TitleText;
    public string DescText;
    public string ThankYouText;
}
