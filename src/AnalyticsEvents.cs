/*
 * Event payload classes, each capturing one analytics occurrence (purchase start, failure or
 * completion, menu close, cross-promotion action, suitcase and gift events), that flatten it into
 * a string-to-string map through asDictionary. The conversion methods add their entries inside try
 * blocks; if reading a field throws, entries already added stay and an "Error" entry holds the
 * exception message. Values are stored as given, so a null field becomes a null value unless the
 * method substitutes text for it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Debug = UnityEngine.Debug;
using Big;
using UniRx;

public class IAPStarted
{
    public IAPItem Item;
    public string Placement;

    public IAPStarted(IAPItem itm, string p)
    {
        Item = itm;
        Placement = p;
    }

    /// <summary>
    /// If Item is null, reading Item.ProductID throws before anything is added, so the map holds
    /// only Error with the exception message.
    /// </summary>
    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            json.Add("ProductID", Item.ProductID);
            json.Add("Placement", Placement);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class IAPNotCompleted
{
    public IAPItem Item;
    public string Status;
    public string Error;

    public IAPNotCompleted(IAPItem itm, string s, string e)
    {
        Item = itm;
        Status = s;
        Error = e;
    }

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            // Null or empty values are written as the literal text "null", so all three keys are
            // present whenever Item is set; e.g. a Status of "" is reported as "null".
            json.Add("ProductID", !string.IsNullOrEmpty(Item.ProductID) ? Item.ProductID : "null");
            json.Add("Status", !string.IsNullOrEmpty(Status) ? Status : "null");
            json.Add("Error", !string.IsNullOrEmpty(Error) ? Error : "null");
        }
        catch (Exception e)
        {
            // Reached when Item is null: nothing has been added yet, so the Error key is still
            // free for the exception message.
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class IAPTransactionState
{
    public IAPItem Item;
    public Product Product;

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();
        // ProductID is added outside the try block, so a null Item throws to the caller instead of
        // producing an Error entry.
        json.Add("ProductID", Item.ProductID);

        try
        {
            json.Add("State", "N/A");
            json.Add("TransactionID", Product.transactionID);
            json.Add("Price", Product.metadata.localizedPrice.ToString());
            json.Add("CurrencyCode", Product.metadata.isoCurrencyCode);
        }
        catch (Exception e)
        {
            // When Product is null, the map keeps ProductID and State and gains Error with the
            // exception message.
            json.Add("Error", e.Message);
        }

        return json;
    }

    public Dictionary<string, string> receiptIDasDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            // Without a receipt the entry is N/A; otherwise the full receipt string from the
            // Product is reported.
            json.Add("ReceiptID", !Product.hasReceipt ? "N/A" : Product.receipt);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class MenuClosed
{
    public string Menu;
    public string Reason;

    public MenuClosed(string Menu, string Reason)
    {
        this.Menu = Menu;
        this.Reason = Reason;
    }

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            json.Add("Menu", Menu);
            json.Add("ReasonClosed", Reason);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class XPromoAction
{
    public string actionType;
    public string target;

    public XPromoAction(string a, string t)
    {
        actionType = a;
        target = t;
    }

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            json.Add("ActionType", actionType);
            json.Add("Target", target);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class SuitcaseOpened
{
    public string Type;
    public string Source;

    /// <summary>
    /// The Rarity argument is stored in Type and reported under the key Type.
    /// </summary>
    public SuitcaseOpened(string Rarity, string Source)
    {
        this.Type = Rarity;
        this.Source = Source;
    }

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            json.Add("Type", Type);
            json.Add("Source", Source);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

/// <summary>
/// Only the reward, open type, sender type and ReceivedIn are reported; SlerpManager and
/// SlerpTransform are carried but never written to the dictionary.
/// </summary>
public class GiftOpened
{
    public Gift Gift;
    public GiftOpenType OpenType;
    public GiftSenderType SenderType;
    public string ReceivedIn;
    public SlerpManager SlerpManager;
    public Transform SlerpTransform;

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            // A null Gift throws here before any entry is added, leaving only Error in the map.
            json.Add("RewardType", Gift.data.reward.Type.ToString());
            json.Add("RewardAmount", Gift.data.reward.Amount.ToString());
            // Enum values are reported by their ToString names.
            json.Add("OpenType", OpenType.ToString());
            json.Add("SenderType", SenderType.ToString());
            json.Add("ReceivedIn", ReceivedIn);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}

public class GiftSent
{
    public GiftSendType SendType;
    public string ReasonSent;

    /// <summary>
    /// When no reason is passed, the send is reported as FromMailbox.
    /// </summary>
    public GiftSent(GiftSendType sendType, string reason = "FromMailbox")
    {
        SendType = sendType;
        ReasonSent = reason;
    }

    public Dictionary<string, string> asDictionary()
    {
        var json = new Dictionary<string, string>();

        try
        {
            json.Add("SendType", SendType.ToString());
            json.Add("ReasonSent", ReasonSent);
        }
        catch (Exception e)
        {
            json.Add("Error", e.Message);
        }

        return json;
    }
}
