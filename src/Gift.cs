/*
 * Describes one gift in two shapes: a received gift with reward data, sender and a list of gift
 * IDs, or an outgoing gift naming only its recipient.
 */
using System.Collections.Generic;

public class Gift
{
    public GiftData data;
    public string FromID;
    public string FromName;
    public string ToID;
    public string ToName;
    public List<string> GiftIDs;
    public GiftSenderType SenderType;

    /// <summary>
    /// Starts GiftIDs with the single given ID. The sender type defaults to a friend sender when
    /// not passed.
    /// </summary>
    public Gift(GiftData gd, string fromid, string fromname, string giftID, GiftSenderType senderType = GiftSenderType.FBFriend)
    {
        data = gd;
        FromID = fromid;
        FromName = fromname;
        GiftIDs = new List<string>();
        GiftIDs.Add(giftID);
        SenderType = senderType;
    }

    /// <summary>
    /// Leaves data, the sender fields and GiftIDs null, so only the recipient fields are usable.
    /// </summary>
    public Gift(string toID, string toName)
    {
        ToID   = toID;
        ToName = toName;
    }
}
