/*
 * Builds the list of in-app purchase offers and keeps it current. Start first routes purchase
 * results into UI notifications. It then creates one IAPShopItem for each entry in
 * IAPService.Items, parents it under ConentNode and records it in m_shopItems. Last, it subscribes
 * to ProductDataFetched so that every recorded item refreshes its price and title once store data
 * arrives. The fetch subscription is made after SetupItems, so the list is already filled when a
 * refresh can first run.
 */
using Big;
using Zenject;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class IAPShopManager : MonoBehaviour {

    [Inject] private IAPService IAPs;
    [Inject] private LocalizationService Localization;
    [Inject] private GameInstantiator Instantiator;
    [Inject] private UIState UI;

    [SerializeField]
    private Transform ConentNode;

    [SerializeField]
    private IAPShopItem PrefabIAPShopItem;

    List<IAPShopItem> m_shopItems = new List<IAPShopItem>();

    protected void Start(){
        // Notify with an overlay when the IAP is purchased
        IAPs.IAPCompleted.Subscribe(iap => UI.Notifications.OnNext(Localization.Text("IapNotification.Completed.Text", iap.Item.Reward.Amount.ToString()))).AddTo(this);
        // Only not-completed purchases with the status "Failed" raise a notification; any other
        // status passes silently.
        IAPs.IAPNotCompleted.Where(iap => iap.Status == "Failed").Subscribe(iap => UI.Notifications.OnNext(Localization.Text("IapNotification.NotCompleted.Text"))).AddTo(this);

        SetupItems();

        // Update iap item UI when iap product info is fetched from the store
        IAPs.ProductDataFetched.Where(fetched => fetched).Subscribe(_ => SetupStoreInformationForItems()).AddTo(this);
    }

    protected void SetupItems() {
        foreach (var pair in IAPService.Items) {
            var iapItem = pair.Value;
            var itemObject = Instantiator.Instantiate(PrefabIAPShopItem.gameObject); // Instantiate Prefab item UI

            itemObject.transform.SetParent(ConentNode.transform, false);


            var item = itemObject.GetComponent<IAPShopItem>();
            // One product ID gets the popular badge and another gets the valuable badge; every
            // other product shows neither.
            item.Init(iapItem, iapItem.ProductID == "com.selnevan.city.iap3", iapItem.ProductID == "com.selnevan.city.iap5");

            m_shopItems.Add(item);
        }
    }

    protected void SetupStoreInformationForItems() { // Update iap item's ui upon fetching store info.
        foreach (var item in m_shopItems) {
            item.SetupStoreInformation();
        }
    }
}
