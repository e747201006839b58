/*
 * Shows one in-app purchase offer in the shop. Init stores the item and places an image
 * instantiated from a path built from the item's name under ImageParent. It then fills in the
 * title, both badges, the reward amount and the price. SetupStoreInformation later rewrites the
 * price and title from store data. Buy sends the stored item to the purchase service with the
 * "store" tag. Init must run before the other two methods, because both read IAPItem.
 */
using Big;
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class IAPShopItem : MonoBehaviour{

    [Inject] private IAPService IAPs;
    [Inject] private LocalizationService Localization;
    [Inject] private GameInstantiator Instantiator;

    private IAPItem IAPItem;

    [SerializeField]
    private Text UpgradeItemTitleText;

    [SerializeField]
    private GameObject PopularBadge;

    [SerializeField]
    private GameObject ValuableBadge;

    [SerializeField]
    private GameObject ImageParent;

    [SerializeField]
    private Text UpgradeItemValuesText;

    [SerializeField]
    private Text PurchasePriceText;

    public void Init(IAPItem iapItem, bool popBadge, bool valBadge) {
        IAPItem = iapItem;

        //Instantiate the item image inside the image parent
        var IAPImage = Instantiator.Instantiate("IAPItems/IAPImg." + iapItem.Name);
        IAPImage.transform.SetParent(ImageParent.transform, false);

        UpgradeItemTitleText.text = Localization.Text(iapItem.Name);
        PopularBadge.SetActive(popBadge);
        ValuableBadge.SetActive(valBadge);
        UpgradeItemValuesText.text = iapItem.Reward.Amount.ToString();
        // When PriceStringOrNull is null, a localized default price text is shown instead.
        PurchasePriceText.text = iapItem.PriceStringOrNull ?? Localization.Text ("IapItem.DefaultPrice.Text");
    }

    public void SetupStoreInformation(){
        PurchasePriceText.text = IAPItem.PriceStringOrNull ?? Localization.Text ("IapItem.DefaultPrice.Text");
        // The store title is used when present; otherwise the localized name set in Init stays.
        UpgradeItemTitleText.text = IAPItem.TitleOrNull ?? Localization.Text(IAPItem.Name);
    }

    public void Buy(){
        IAPs.BuyIAP (IAPItem, "store");
    }
}
