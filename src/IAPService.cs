/*
 * Runs in-app purchases and publishes their progress through reactive properties that other code
 * observes. Product definitions are parsed from the iap table into the static Items map, and the
 * store wrapper is created only once an internet connection is first reported. Instance is static,
 * so later IAPService objects register with the existing wrapper instead of setting up again.
 * BuyIAP records the start, then either hands the product to the store controller or reports a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UniRx;
using Zenject;
using Debug = UnityEngine.Debug;

public class IAPService
{
    public static Dictionary<string, IAPItem> Items = new Dictionary<string, IAPItem>();

    /// <summary>
    /// Built from a stream that never emits, so each property holds its type's default (null or
    /// false) until code sets it.
    /// </summary>
    public ReactiveProperty<IAPStarted> IAPStarted =
        Observable.Never<IAPStarted>().ToReactiveProperty();

    public ReactiveProperty<IAPNotCompleted> IAPNotCompleted =
        Observable.Never<IAPNotCompleted>().ToReactiveProperty();

    public ReactiveProperty<IAPTransactionState> IAPCompleted =
        Observable.Never<IAPTransactionState>().ToReactiveProperty();

    public ReactiveProperty<IAPTransactionState> IAPValidated =
        Observable.Never<IAPTransactionState>().ToReactiveProperty();

    public ReactiveProperty<bool> ProductDataFetched = Observable.Never<bool>().ToReactiveProperty();
    public ReactiveProperty<bool> PurchaseInProgress = Observable.Never<bool>().ToReactiveProperty();

    public static Dictionary<string, IAPItem> parseIAPs()
    {
        // Skips the header row; column 0 is the product ID, column 2 goes to IAPItem and column 3
        // is parsed as the reward. A repeated product ID makes ToDictionary throw.
        return TSVParser.parser.parseResource("iap")
            .Skip(1)
            .Select(line => new IAPItem(line[0], line[2], Reward.parseReward(line[3])))
            .ToList()
            .ToDictionary(t => t.ProductID, t => t);
    }

    [Inject("Root")]
    GameObject Root;

    [Inject] ConnectivityService ConnectivityService;

    [PostInject]
    public void Init()
    {
        // An existing wrapper means setup already ran: register with it, copy its fetched state,
        // and skip parsing and waiting for a connection.
        if (Instance != null)
        {
            Instance.ReportTo(this);
            ProductDataFetched.Value = Instance.DataFetched;
            return;
        }

        Debuggable.debug(this, "Initialising IAPService.");
        Items = parseIAPs();

        // Take(1) creates the wrapper on the first available connection only; the subscription
        // ends with Root.
        ConnectivityService.InternetConnectionAvailable.Where(avail => avail)
            .Take(1)
            .Subscribe(_ => InitIAPs())
            .AddTo(Root);
    }

    void InitIAPs()
    {
        Debuggable.debug(this, "IAPService: Preparing to fetch store data.");
        Instance = new UnityIAPs(this,
            Items);
    }

    public IAPItem CurrentlyActiveIAP = null;

    static UnityIAPs Instance;

    public void BuyIAP(IAPItem item, string placement)
    {
        Debuggable.debug(this, $"BuyIAP: {item.ProductID} placement {placement}");
        IAPStarted.Value = new IAPStarted(item, placement);

        if (Instance != null && Instance.StoreController != null)
        {
            //this means we've been initialised
            CurrentlyActiveIAP = item;
            // ForceNotify signals observers even if a purchase was already marked in progress.
            PurchaseInProgress.SetValueAndForceNotify(true);
            Instance.StoreController.InitiatePurchase(item.ProductID);
        }
        else
            IAPNotCompleted.Value =
                new IAPNotCompleted(item, "Failed", "UnityIAPs not initialized.");
    }

    public void RestorePurchases()
    {
        if (Instance != null && Instance.StoreController != null
        ) Instance.RestorePurchases();
    }
}
