/*
 * Fills the not-enough-gems panel from the runner's missing-gem count: the message text, and a
 * suggested gem pack with its amount, price, title and image. QuickBuy then buys that pack and
 * returns to the menu that was open before.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;
using Zenject;
using System.Linq;
using Button = UnityEngine.UI.Button;
using Text = UnityEngine.UI.Text;

public class NotEnoughGemsManager : MonoBehaviour
{
    [Inject] private IAPService IAPs;

    [Inject] private NotEnoughGemsRunner Runner;

    [Inject] private LocalizationService Localization;

    [Inject] private UIState uiState;

    [Inject] private GameInstantiator instantiator;

    [SerializeField] private UnityEngine.UI.Text MissingGemsText;

    [SerializeField] private UnityEngine.UI.Text GemAmount;
    [SerializeField] private UnityEngine.UI.Text IAPPrice;
    [SerializeField] private Transform IAPImageTransform;
    [SerializeField] private UnityEngine.UI.Text GemPackName;

    private IAPItem QuickBuyItem = null;

    // Sprite containers
    private GameObject IAPImage;

    protected void Start()
    {
        Runner.MissingGems.Select(missing => Localization.Text("CODE.NotEnoughGems.MissingGems.Text", missing.ToString()))
            .SubscribeToText(MissingGemsText)
            .AddTo(this);

        Runner.MissingGems
            .Subscribe(misssing => FindBestIAP(misssing))
            .AddTo(this);
    }


    void FindBestIAP(long missingGems)
    {
        QuickBuyItem = null;

        foreach (var pair in IAPService.Items)
        {
            // Selection starts with the first item. It then switches to a pack that covers the
            // shortfall and is cheaper, or to a larger pack while the current one falls short.
            // E.g. missing 120 with packs 100/1.99, 500/4.99 and 1200/9.99 in that order: 100 is
            // taken first, then 500 because 100 falls short, and 1200 is neither cheaper nor
            // needed. The result depends on the order of IAPService.Items.
            if (QuickBuyItem == null ||
                 (pair.Value.Reward.Amount >= missingGems && pair.Value.PriceOrDefault < QuickBuyItem.PriceOrDefault) ||
                    (missingGems > QuickBuyItem.Reward.Amount && pair.Value.Reward.Amount > QuickBuyItem.Reward.Amount))
            {
                QuickBuyItem = pair.Value;
            }
        }

        if (QuickBuyItem == null) return;

        GemAmount.text = QuickBuyItem.Reward.Amount.ToString();

        IAPPrice.text = QuickBuyItem.PriceStringOrNull ?? Localization.Text("IapItem.DefaultPrice.Text");

        GemPackName.text = QuickBuyItem.TitleOrNull ?? Localization.Text(QuickBuyItem.Name);

        if(IAPImage != null) Destroy(IAPImage);
        // The callback reads QuickBuyItem when it runs on the next frame, and Destroy takes effect
        // at the end of the current frame.
        Observable.NextFrame()
            .Subscribe(_ =>
            {
                IAPImage = instantiator.Instantiate("IAPItems/IAPImg." + QuickBuyItem.Name);
                IAPImage.transform.SetParent(IAPImageTransform, false);
            })
        .AddTo(this);
    }


    public void QuickBuy()
    {
        if (QuickBuyItem == null) return;

        IAPs.BuyIAP(QuickBuyItem, "quick buy");
        uiState.MenuOpen.Value = Runner.PreviousMenu.Value;
    }
}
