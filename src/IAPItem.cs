/*
 * Describes one purchasable item: a product id, a display name and the Reward it grants, with
 * store metadata assigned later from outside. Until that metadata is set, the price falls back to
 * the reward amount and the price string and title are null, while asDictionary catches the
 * failure and returns only an Error entry. Both title paths cut the store title at its first "("
 * in the same way.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine;
/*
 Helper class to identify items and helper methods for IAP
 */
public class IAPItem
{
    public Reward Reward;
    public string ProductID;
    public string Name;
    public ProductMetadata StoreProduct;


    public IAPItem(string id, string name, Reward reward)
    {
        ProductID = id;
        Name = name;
        this.Reward = reward;
    }

    /// <summary>
    /// Without store data the reward amount is used, so items then compare by amount rather than by
    /// real price.
    /// </summary>
    public decimal PriceOrDefault => StoreProduct != null ? StoreProduct.localizedPrice : (decimal)Reward.Amount;

    public string PriceStringOrNull => StoreProduct != null ? StoreProduct.localizedPriceString : null;

    public string TitleOrNull
    {
        get
        {
            string localizedTitle = null;
            try
            {
                if (StoreProduct != null)
                {
                    // E.g. for "Gems (x)" the "(" is at 5, so end is 4 and the result is "Gems".
                    // With no "(" IndexOf gives -1, so end is -2 and the whole title is kept.
                    var end = StoreProduct.localizedTitle.IndexOf("(") - 1;
                    if (end < 0)
                        end = StoreProduct.localizedTitle.Length;
                    localizedTitle = StoreProduct.localizedTitle.Substring(0, end);
                }
            }
            catch (Exception e)
            {
                Debug.Log("Error in parsing localizedTitle " + e);
            }
            return localizedTitle;
        }
    }

    public Dictionary<string, string> asDictionary()
    {
        Dictionary<string, string> product = new Dictionary<string, string>();
        try
        {
            var end = StoreProduct.localizedTitle.IndexOf("(") - 1;
            if (end < 0)
                end = StoreProduct.localizedTitle.Length;
            var localizedTitle = StoreProduct.localizedTitle.Substring(0, end);
            product.Add("Title"      , localizedTitle);
            product.Add("Description", StoreProduct.localizedDescription);
            product.Add("Price"      , StoreProduct.localizedPrice.ToString());
        } catch(Exception e ) {
            product.Add("Error", e.Message);
        }
        return product;
    }
}
