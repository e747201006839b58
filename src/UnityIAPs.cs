using System;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System.Collections.Generic;

/// <summary>
/// Initialize later calls OnInitialized or OnInitializeFailed.
/// </summary>
public class UnityIAPs: IStoreListener {
    // Unity IAP objects
    public IStoreController StoreController; // The Unity Purchasing system.
    public IAppleExtensions AppleExtensions;
    public bool DataFetched;
    private IAPService IAPs; // The classes that will listen for our IAP events
    // This is the Google Play Store license key you get in the Google Play Developer Console.
    const string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    public UnityIAPs(IAPService listener, Dictionary<string, IAPItem> itms) {

        IAPs = listener;

        var module = StandardPurchasingModule.Instance();

        var builder = ConfigurationBuilder.Instance(module);

        // Add our products to the ConfigurationBuilder so that Unity IAP can do the right thing for our store and device.
        foreach (var itm in itms) {
            // Every item is registered as consumable, keyed by the dictionary key.
            builder.AddProduct(itm.Key, ProductType.Consumable);
        }

        // IMPORTANT: To be able to check if the signature is valid for an Android purchase, you need to add the public key given by Google before calling UnityPurchasing.Initialize().
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GooglePlayPublicKey);

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Later events go to the new service; earlier ones stay with the old.
    /// </summary>
    public void ReportTo(IAPService iaps) => IAPs = iaps;

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Debuggable.debug(this, "UnityIAPs.OnInitialized " + controller + " " + extensions);
        // Store the controller.
        StoreController = controller;
        AppleExtensions = extensions.GetExtension<IAppleExtensions>();
        AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);
        // Store metadata is copied only for known products that are available to purchase;
        // matching uses IAPService.Items by store-specific id, not the constructor's dictionary.
        foreach(var product in controller.products.all)
            if(IAPService.Items.ContainsKey(product.definition.storeSpecificId)) {
                Debuggable.debug(this, "Added: " + product);
                if(product.availableToPurchase) IAPService.Items[product.definition.storeSpecificId].StoreProduct = product.metadata;
            } else Debuggable.debug(this, "Product ID : " + product.definition.storeSpecificId + " does not exist in our configuration.");
        // Flags are set after the copy so listeners see filled metadata.
        IAPs.ProductDataFetched.Value = true;
        DataFetched = true;
    }

    /// <summary>
    /// Only logs; ProductDataFetched and DataFetched are not set here.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) {
        Debuggable.debug(this, "IAPService.OnInitializeFailed Billing failed to initialize!");
        switch(error)
        {
            case InitializationFailureReason.AppNotKnown:          
                Debuggable.debug(this, "Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debuggable.debug(this, "Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debuggable.debug(this, "No products available for purchase!");
                break;
        }
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        Debuggable.debug(this, "Purchase OK: " + e.purchasedProduct.definition.id);
            //get encoded data from resources - you use your resoures to decode the key
        bool receiptOK = false;
        // Any validation exception leaves receiptOK false; it turns true only if some receipt
        // entry names a known item matching the purchased store-specific id.
        try
        {
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
            var result = validator.Validate(e.purchasedProduct.receipt);
            foreach(IPurchaseReceipt productReceipt in result)
                if(IAPService.Items.ContainsKey(productReceipt.productID) && productReceipt.productID == e.purchasedProduct.definition.storeSpecificId) receiptOK = true;
        }
        catch(Exception ex) { Debuggable.debug(this, "Invalid receipt - " + ex.Message); }

        // Forced notify so listeners hear false even when it already was.
        IAPs.PurchaseInProgress.SetValueAndForceNotify(false);
        IAPItem item;
        // IAPCompleted fires for any known product whatever the receipt; IAPValidated only for a
        // checked receipt. Unknown products raise neither.
        if(IAPService.Items.TryGetValue(e.purchasedProduct.definition.storeSpecificId, out item)) {
            IAPs.IAPCompleted.Value = new IAPTransactionState{ Item = item, Product = e.purchasedProduct };
            if(receiptOK) IAPs.IAPValidated.Value = new IAPTransactionState{ Item = item, Product = e.purchasedProduct };
        }
        // Complete tells the store the purchase is finished, so it is not delivered again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
        Debuggable.debug(this, "Purchase failed: " + i.definition.id + " " + p);
        IAPs.PurchaseInProgress.SetValueAndForceNotify(false);
        if(p == PurchaseFailureReason.UserCancelled) IAPs.IAPNotCompleted.Value = new IAPNotCompleted(IAPs.CurrentlyActiveIAP, "Cancelled", p.ToString());
        else IAPs.IAPNotCompleted.Value = new IAPNotCompleted(IAPs.CurrentlyActiveIAP, "Failed", p.ToString());
    }

    private void OnDeferred(Product item) { Debuggable.debug(this, "Purchase deferred: " + item.definition.id); }
    private void OnTransactionsRestored(bool success) { Debuggable.debug(this, "Transactions restored."); }
    /// <summary>
    /// Works only after OnInitialized has set AppleExtensions.
    /// </summary>
    public void RestorePurchases() { AppleExtensions.RestoreTransactions(OnTransactionsRestored); }
}
