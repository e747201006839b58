/*
 * Starts a Flurry session at most once per process and reports validated in-app purchases and
 * custom events to Flurry and Omniata. Initialize checks the static flag before any Flurry setup,
 * then subscribes to the IAP service's validated-purchase stream, with the subscription tied to
 * the root object's lifetime. Each validated purchase increments the player's purchase count and
 * is sent to Omniata as revenue.
 */
using System;
using Zenject;
using Analytics;
using OmniataSDK;
using UnityEngine;
using System.Collections.Generic;
using UniRx;
using System.Linq;

public class AnalyticsService : IInitializable
{
    [Inject]
    private BaseData baseData;

    [Inject]
    private GameSettings settings;

    [Inject]
    private GameService game;

    [Inject]
    private IAPService IAPs;

    [Inject("Root")]
    private GameObject root;

    /// <summary>
    /// Static, so it is shared by every instance: a second Initialize skips the Flurry setup but
    /// still adds its own purchase subscription.
    /// </summary>
    public static bool flurryInitialized;

    public void Initialize()
    {
        if (!flurryInitialized)
        {
            Flurry.Instance.LogUserID(this.baseData.playerId);
            Flurry.Instance.LogAppVersion(UnityEngine.Application.version);
            Flurry.Instance.StartSession(this.settings.Flurry.FlurryIosApiKey, settings.Flurry.FlurryAndroidApiKey);
        }

        flurryInitialized = true;

        this.IAPs.IAPValidated
             .Subscribe((iapValidated) => this.logPurchaseEvent(iapValidated))
             .AddTo(root);
    }

    private void logPurchaseEvent(IAPTransactionState parameters)
    {
        this.game.Player.PurchasesMade.Value++;
        var iapParameters = parameters.asDictionary();
        // A missing Price key becomes "0.0", and if TryParse fails it sets price to 0, so revenue
        // is never left unset.
        var priceString = iapParameters.ContainsKey("Price") ? iapParameters["Price"] : "0.0";
        double price = 0;
        double.TryParse(priceString, out price);
        var currency = iapParameters.ContainsKey("CurrencyCode") ? iapParameters["CurrencyCode"] : "NA";
        // Platform and device fields are added to the same dictionary that came from the
        // transaction, so Omniata receives the purchase fields and these together.
        iapParameters.Add("om_platform", Application.platform.ToString());
        iapParameters.Add("om_device", SystemInfo.deviceModel);
        iapParameters.Add("om_os_version", SystemInfo.operatingSystem);
        Omniata.Instance.TrackOmRevenue(price, currency, iapParameters);
    }

    public void trackEvent(string key, Dictionary<string, string> parameters, List<string> flurryKeys = null)
    {
        // Flurry receives only parameters whose keys appear in flurryKeys, so a null list sends an
        // empty dictionary to Flurry; Omniata always gets the full parameters.
        var newParameters = parameters.Where(p => flurryKeys != null && flurryKeys.Contains(p.Key)).ToDictionary(elem => elem.Key, elem => elem.Value);
        Flurry.Instance.LogEvent(key, newParameters);
        Omniata.Instance.TrackOm(key, parameters);
    }
}
