/*
 * Reports player identity, sessions and validated purchases to the Tune SDK. Initialize sets up
 * the SDK and user ids, then subscribes to the Facebook id, new sessions and IAP validations, each
 * subscription disposed along with the root GameObject.
 */
using TuneSDK;
using Zenject;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;

public class TuneService : IInitializable {
    [Inject]
    private BaseData baseData;
    [Inject]
    private SessionService sessionService;
    [Inject]
    private IAPService iap;
    [Inject("Root")]
    private GameObject root;

    public void Initialize() {
        Tune.Init("YOUR_ADVERTISER_ID", "YOUR_CONVERSION_KEY");
        if (baseData.TuneIsOldUser) {
            Tune.SetExistingUser(true);
        }

        Tune.SetUserId(baseData.playerId);

        baseData.FBId.Subscribe(fbid => Tune.SetFacebookUserId(fbid)).AddTo(root);

        sessionService.newSession.Subscribe(_ => Tune.MeasureSession()).AddTo(root);

        iap.IAPValidated
            .Select(s => toTUNEPurchaseEvent(s))
            .Subscribe(t => Tune.MeasureEvent(t)).AddTo(root);
    }

    /// <summary>
    /// Builds a single-item purchase event with quantity 1, where unit price, item revenue and
    /// event revenue all equal the product's localized price converted from decimal to double.
    /// </summary>
    private TuneEvent toTUNEPurchaseEvent(IAPTransactionState state) {
        var t = new TuneEvent("purchase");
        Product p = state.Product;
        TuneSDK.TuneItem[] items = new [] {
            new TuneSDK.TuneItem {
                name = state.Item.Name,
                quantity = 1,
                unitPrice = (double)p.metadata.localizedPrice,
                revenue = (double)p.metadata.localizedPrice
            }
        };
        t.eventItems = items;
        t.revenue = (double)p.metadata.localizedPrice;
        t.currencyCode = p.metadata.isoCurrencyCode;
        t.receipt = p.receipt;
        // The store transaction ID becomes the advertiser reference id.
        t.advertiserRefId = p.transactionID;
        return t;
    }
}
