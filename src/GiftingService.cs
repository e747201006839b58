/*
 * Manages gift exchange with friends through the injected Facebook service: it keeps reactive
 * lists of received and sendable gift items, opens received gifts and turns them into rewards, and
 * sends gifts to everyone or back to senders. Init runs after injection and builds a weighted roll
 * table from the "gifts" resource, which RandomizeGift draws from. Initialize wires subscriptions
 * that refetch requests, remove UI items when a sender or recipient ID is pushed, and grant
 * rewards whenever GiftOpened changes. Sending is asynchronous: a method subscribes to the next
 * GiftsSent change before it issues the request, and BlockingState is raised while a send or
 * open-all runs. All subscriptions live as long as the Root game object.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static TSVParser;
using UniRx;
using UnityEngine;
using Zenject;

public class GiftingService : IInitializable
{
    #region Injections
    [Inject] private FacebookService facebook;
    [Inject] private GameService game;
    [Inject] private ConnectivityService connection;
    [Inject] private LocalizationService loc;
    [Inject] private TimeService timeService;
    [Inject] private UIState uiState;
    [Inject("Root")] private GameObject root;
    [Inject] private RewardService rewardService;
    [Inject] private SuitcaseRunner suitCases;
    #endregion Injections

    /// <summary>
    /// Gift definitions in resource order; the second tuple item in m_giftRandomizer indexes into
    /// this list.
    /// </summary>
    private List<GiftData> m_giftDatas;
    private List<string> m_devGiftData = new List<string> { "dev_1" };

    #region Fields
    public ReactiveCollection<GiftMenuItem> ReceiveItems = new ReactiveCollection<GiftMenuItem>();
    public ReactiveCollection<SendGiftMenuItem> SendItems = new ReactiveCollection<SendGiftMenuItem>();
    /// <summary>
    /// Roll table built in Init: one entry per gift, pairing its roll range with its index in
    /// m_giftDatas.
    /// </summary>
    private List<Tuple<Range<int>, int>> m_giftRandomizer = new List<Tuple<Range<int>, int>>();
    /// <summary>
    /// True while a send-to-all, open-all or gift-back is in progress; while it is set, the refetch
    /// of requests on resume is held back until it turns false.
    /// </summary>
    public ReactiveProperty<bool> BlockingState = new ReactiveProperty<bool>();
    public ReactiveProperty<bool> RefreshUI = new ReactiveProperty<bool>();
    public ReactiveProperty<bool> AddToSendUI = new ReactiveProperty<bool>();
    public ReactiveProperty<string> GiftOpenedFromID = new ReactiveProperty<string>();
    public ReactiveProperty<string> GiftSentToID = new ReactiveProperty<string>();
    /// <summary>
    /// Built from a never-emitting source, so it holds no initial value and subscribers are not
    /// called until a value is assigned; this keeps the GiveGiftReward subscription in Initialize
    /// from firing on a default at startup.
    /// </summary>
    public ReactiveProperty<GiftOpened> GiftOpened = Observable.Never<GiftOpened>().ToReactiveProperty();
    public ReactiveProperty<GiftSent> GiftSent = Observable.Never<GiftSent>().ToReactiveProperty();
    public ReactiveProperty<bool> DailyGiftingAvailable = new ReactiveProperty<bool>();
    public ReactiveProperty<GiftRewardGiven> GiftRewardGiven = Observable.Never<GiftRewardGiven>().ToReactiveProperty();
    #endregion Fields

    private static readonly System.Random m_random = new System.Random();
    /// <summary>
    /// Skips the header row; each row holds a reward string in column 0 and an integer weight in
    /// column 1, and Int32.Parse throws on a non-numeric weight.
    /// </summary>
    private static List<GiftData> parseGiftData()
    {
        return parser.parseResource("gifts")
            .Skip(1)
            .Select(line => new GiftData(Reward.parseReward(line[0]), Int32.Parse(line[1])))
            .ToList();
    }

    [PostInject]
    private void Init()
    {
        m_giftDatas = parseGiftData();
        for (int i = 0; i < m_giftDatas.Count; i++)
        {
            GiftData gift = m_giftDatas[i];
            // Each gift owns a contiguous block of `weight` rolls starting right after the
            // previous block's Maximum. With weights 3 and 5 the ranges are 1..3 and 4..8; a
            // weight of 0 gives an empty range.
            int roll = m_giftRandomizer.Count <= 0 ? 1 : m_giftRandomizer.Last().Item1.Maximum + 1;
            int range = roll + gift.weight - 1;
            Range<int> rollRange = new Range<int> { Minimum = roll, Maximum = range };
            m_giftRandomizer.Add(new Tuple<Range<int>, int>(rollRange, i));
        }

        // Zero session numbers are filtered out and the first nonzero one is skipped, so
        // daily-gifting availability is recomputed only on later session changes, with a forced
        // notify even when the result repeats.
        game.Player.SessionNumber.Where(sessionNo => sessionNo != 0).Skip(1).Subscribe(_ =>
            DailyGiftingAvailable.SetValueAndForceNotify(CheckDailyGiftingAvailable())).AddTo(root);
    }

    public void Initialize()
    {
        // Pushing a sender ID destroys and removes the first received item from that sender; empty
        // IDs and IDs with no matching item are ignored.
        GiftOpenedFromID.Where(id => !String.IsNullOrEmpty(id)).Select(id =>
            ReceiveItems.Where(itm => itm.Gift.FromID == id).FirstOrDefault()).Where(itm => itm != null).Subscribe(itm =>
            {
                itm.gameObject.DestroyAndNotify();
                ReceiveItems.Remove(itm);
            }).AddTo(root);

        // The same removal for send items, keyed by recipient; GiftsSentBack forces this after
        // each matched gift back.
        GiftSentToID.Where(id => !String.IsNullOrEmpty(id)).Select(id =>
            SendItems.Where(itm => itm.GiftItm.ToID == id).FirstOrDefault()).Where(itm => itm != null).Subscribe(itm =>
            {
                itm.gameObject.DestroyAndNotify();
                SendItems.Remove(itm);
            }).AddTo(root);

        //Try getting all requests when coming out of background, get all requests if we need refreshing and we go from blocking state to unblocking state
        Observable.EveryApplicationPause().CombineLatest(facebook.PlayerDataFetched, (pause, fetched) => pause ? false : fetched)
            .Where(refresh => refresh && !BlockingState.Value).Subscribe(_ => facebook.GetAllRequests()).AddTo(root);
        // CombineLatest above emits only after at least one pause event, and it skips resumes
        // while blocked; this subscription covers those resumes by waiting for the first moment
        // BlockingState is false with player data fetched, then fetching once.
        Observable.EveryApplicationPause().Where(pause => !pause && BlockingState.Value)
            .SelectMany(_ => BlockingState.Where(state => !state && facebook.PlayerDataFetched.Value).Take(1)).Subscribe(_ => facebook.GetAllRequests()).AddTo(root);

        // Forces a UI refresh each time either flag changes while both are true.
        facebook.PlayerDataFetched.CombineLatest(facebook.GiftsFetched, (dataFetched, giftsFetched) => dataFetched && giftsFetched)
            .Where(fetched => fetched).Subscribe(_ => RefreshUI.SetValueAndForceNotify(true)).AddTo(root);

        // Setting NewFBFriends back to false after handling re-arms the trigger; that false
        // emission is filtered out here.
        facebook.NewFBFriends.Where(newfriends => newfriends && facebook.PlayerDataFetched.Value && facebook.GiftsFetched.Value)
            .Do(_ => Debuggable.debug(this, "REFRESHING SEND ITEMS FROM NEW FRIEND FARMERS ADDED")).Subscribe(_ =>
            {
                AddToSendUI.SetValueAndForceNotify(true);
                facebook.NewFBFriends.Value = false;
            }).AddTo(root);

        GiftOpened.Subscribe(gift => GiveGiftReward(gift)).AddTo(root);
    }

    /// <summary>
    /// True only when the popup cooldown setting is positive, that cooldown has elapsed since
    /// GiftsPopUpTimeStamp, and at least one Facebook player's send cooldown has elapsed since
    /// their GiftTimeStamp. DebugBuild bypasses both elapsed-time checks but not the
    /// positive-setting check, and with no Facebook players the result is false. Timestamps are in
    /// ticks, so a difference of 600,000,000 ticks is 60 seconds.
    /// </summary>
    private bool CheckDailyGiftingAvailable()
    {
        if (game.settings.GiftingPopupCooldown > 0)
        {
            TimeSpan gftCoolDown = new TimeSpan(timeService.NowTicks() - game.Player.GiftsPopUpTimeStamp);
            if (gftCoolDown.TotalSeconds >= game.settings.GiftingPopupCooldown || game.settings.DebugBuild)
            {
                foreach (var player in game.Player.FBPlayers)
                {
                    FBPlayer fbp = player.Value;
                    TimeSpan ts = new TimeSpan(timeService.NowTicks() - fbp.GiftTimeStamp);

                    if (ts.TotalSeconds >= game.settings.GiftSendCooldown || game.settings.DebugBuild)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Grants the reward through RewardService with IncomeType.GIFT, then publishes the before and
    /// after values together with the caller's slerp manager and transform through GiftRewardGiven;
    /// a reward that is neither a resource nor a booster throws.
    /// </summary>
    public void GiveGiftReward(GiftOpened go)
    {
        Gift gift = go.Gift;
        Debuggable.debug(this, "Give player " + gift.data.reward.Type + "x" + gift.data.reward.Amount);

        game.Player.LifeTimeGiftsOpened++;

        RewardGiven rewardGiven;
        if (gift.data.reward.isResourceReward())
            rewardGiven = rewardService.AddResourceReward(gift.data.reward, IncomeType.GIFT);
        else if (gift.data.reward.isBoosterReward())
            rewardGiven = rewardService.AddBoosterReward(gift.data.reward, IncomeType.GIFT);
        else
            throw new SystemException("Don't know what to do with reward: " + gift.data.reward.Type);

        GiftRewardGiven.Value = new GiftRewardGiven
        {
            Before = rewardGiven.Before,
            After = rewardGiven.After,
            Reward = rewardGiven.Reward,
            SlerpManager = go.SlerpManager,
            SlerpTransform = go.SlerpTransform
        };

        // Dev gifts are recorded in DevGiftsOpened by their first ID only.
        if (gift.SenderType == GiftSenderType.Dev)
            game.Player.DevGiftsOpened.Add(gift.GiftIDs[0]);
    }
    
    /// <summary>
    /// Does nothing when there are no send items. IDs are joined with commas and the trailing comma
    /// is dropped, so recipients "a" and "b" give "a,b".
    /// </summary>
    public void SendGiftAllFriends()
    {
        //Send gifts to all friends in the gift list
        if (SendItems.Count > 0)
        {
            BlockingState.Value = true;
            string toIDs = String.Empty;
            foreach (SendGiftMenuItem itm in SendItems)
                toIDs += itm.GiftItm.ToID + ",";
            toIDs = toIDs.Remove(toIDs.Length - 1);

            //did a gift request action to the facebook, wait to see if any of the gifts are sent
            facebook.GiftsSent.Skip(1).Do(sent => Debuggable.debug(this, "GIFTS SENT CHANGED TO " + sent)).Take(1).Subscribe(success => GiftsSent(success)).AddTo(root);
            // The result subscription is made before the request goes out, and Skip(1) drops the
            // first emission, so only the next GiftsSent value decides the outcome; GiftsSent
            // clears BlockingState only on failure.
            SendGiftsFB(toIDs);
        }
    }

    public void AppRequestFromGiftingFB()
    {
        string message = loc.Text("CODE.mailbox.AppRequest.Message");
        string title = loc.Text("CODE.mailbox.AppRequest.Title");
        facebook.SendAppRequestFriendSelector(message, title);
    }

    public void SendGiftsFB(string toIDs)
    {
        string message = loc.Text("CODE.mailbox.Gift.Message");
        string title = loc.Text("CODE.mailbox.Gift.Title");
        facebook.GiftWithDirectRequest(toIDs, message, title);
    }

    /// <summary>
    /// GiftsSentIDs is expected to end with a comma, which is cut before splitting, so "a,b,"
    /// becomes ["a", "b"]. On failure, a connection-error notice appears only when the internet is
    /// reported unavailable, and blocking is released.
    /// </summary>
    private void GiftsSent(bool success)
    {
        if (success && !String.IsNullOrEmpty(facebook.GiftsSentIDs.Value))
        {
            uiState.Notifications.OnNext(loc.Text("mailbox.ListItem.SentAFreeGift"));
            
            Debuggable.debug(this, "giftsSent, running animations");
            string itemSentTo = facebook.GiftsSentIDs.Value;
            itemSentTo = itemSentTo.Remove(itemSentTo.Length - 1);
            List<string> sentTo = itemSentTo.Split(',').ToList();

            List<SendGiftMenuItem> itemsToRemove = new List<SendGiftMenuItem>();
            List<SendGiftMenuItem> sendItems = SendItems.ToList();
            foreach (string sent in sentTo)
            {
                foreach (SendGiftMenuItem sendItem in sendItems)
                {
                    if (sent == sendItem.GiftItm.ToID)
                        itemsToRemove.Add(sendItem);
                }
            }
            // Items are notified only after both loops finish, so anything they change cannot
            // disturb the matching.
            foreach (SendGiftMenuItem itm in itemsToRemove)
                itm.GiftSent(GiftSendType.SendToAll);
        }
        else
        {
            if (!connection.InternetConnectionAvailable.Value)
                uiState.Notifications.OnNext(loc.Text("CODE.GenericConnectionError.Text"));

            BlockingState.Value = false;
        }
    }

    /// <summary>
    /// Coroutine that opens received gifts one at a time over a copy of ReceiveItems, so changes to
    /// the collection while it waits do not affect the loop. If any gift fails to open, blocking is
    /// released and the coroutine ends without gifting back. Otherwise the queued senders are
    /// gifted back, or blocking is released if none were queued. Nothing happens when there are no
    /// received items.
    /// </summary>
    public IEnumerator OpenGiftsOneByOne()
    {
        if (ReceiveItems.Count > 0)
        {
            BlockingState.Value = true;
            List<GiftMenuItem> tmp = ReceiveItems.ToList();
            string toIDs = String.Empty;
            foreach (GiftMenuItem g in tmp)
            {
                if (g.Gift.SenderType != GiftSenderType.Dev)
                {
                    FBPlayer fbp;
                    if (game.Player.FBPlayers.TryGetValue(g.Gift.FromID, out fbp))
                    {
                        TimeSpan ts = new TimeSpan(timeService.NowTicks() - fbp.GiftTimeStamp);
                        // A sender is queued only if it is not a dev sender, is a known Facebook
                        // player, and its send cooldown has elapsed or the build is a debug build;
                        // a sender with several gifts is queued once per gift.
                        if (ts.TotalSeconds >= game.settings.GiftSendCooldown || game.settings.DebugBuild)
                        {
                            toIDs += g.Gift.FromID + ",";
                        }
                    }
                }
                    
                g.OpenAll();
                // Waits frame by frame until the item reports it has finished opening.
                yield return new WaitUntil(() => !g.Opening);
                if (g.FailedToOpen)
                {
                    BlockingState.Value = false;
                    yield break;
                }
            }

            if (toIDs.Length > 0)
            {
                toIDs = toIDs.Remove(toIDs.Length - 1);
                GiftBack(toIDs, GiftSendType.ReciprocatedFromOpenAll);
            }
            else
                BlockingState.Value = false;
        }
    }
    
    /// <summary>
    /// Subscribes to the next GiftsSent value first, then issues the request after a 1.5 second
    /// delay; blocking is released once that result arrives, whether or not it succeeded.
    /// </summary>
    public void GiftBack(string toIDs, GiftSendType sendType)
    {
        //did a gift request action to the facebook, wait to see if any of the gifts are sent
        facebook.GiftsSent.Skip(1).Take(1).Subscribe(success =>
        {
            GiftsSentBack(success, sendType);
            BlockingState.Value = false;
        }).AddTo(root);
        Observable.Return(true).Delay(TimeSpan.FromSeconds(1.5)).Subscribe(a => SendGiftsFB(toIDs)).AddTo(root);
    }

    /// <summary>
    /// On success, publishes a GiftSent event tagged with the send type. Then, for each returned ID
    /// that matches a send item, it updates that player's timestamp and counter and forces
    /// GiftSentToID, which makes the subscription in Initialize destroy and remove the item.
    /// Failure does nothing here.
    /// </summary>
    private void GiftsSentBack(bool success, GiftSendType sendType)
    {
        if (success && !String.IsNullOrEmpty(facebook.GiftsSentIDs.Value))
        {
            GiftSent.Value = new GiftSent(sendType, "FromMailbox");

            string itemSentTo = facebook.GiftsSentIDs.Value;
            itemSentTo = itemSentTo.Remove(itemSentTo.Length - 1);
            List<string> sentTo = itemSentTo.Split(',').ToList();

            // A copy is iterated because each forced GiftSentToID removes the matching item from
            // SendItems during the loop.
            List<SendGiftMenuItem> sendItems = SendItems.ToList();
            foreach (string sent in sentTo)
            {
                foreach (SendGiftMenuItem itm in sendItems)
                {
                    if (itm.GiftItm.ToID == sent)
                    {
                        Debuggable.debug(this, "found a player in the send list that we sent a gift back already");
                        GiftSentToPlayer(itm.GiftItm.ToID);
                        GiftSentToID.SetValueAndForceNotify(itm.GiftItm.ToID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// LifeTimeGiftsSent is incremented for any ID; the cooldown timestamp is reset only for
    /// players found in FBPlayers.
    /// </summary>
    public void GiftSentToPlayer(string toID)
    {
        Debuggable.debug(this, "Sent a gift to player " + toID);
        game.Player.LifeTimeGiftsSent++;
        FBPlayer fbp;
        if (game.Player.FBPlayers.TryGetValue(toID, out fbp))
            fbp.GiftTimeStamp = timeService.NowTicks();
    }

    /// <summary>
    /// Draws r from 1 to the last range's Maximum, since Next's upper bound is exclusive, and picks
    /// the gift whose range holds r. With weights 3 and 5, totalRange is 9 and r = 5 selects the
    /// second gift. The table must not be empty, because Last throws.
    /// </summary>
    public GiftData RandomizeGift(int triedTimes = 0)
    {
        int totalRange = m_giftRandomizer.Last().Item1.Maximum + 1;
        int r = m_random.Next(1, totalRange);
        int chosenIndex = m_giftRandomizer.First(entry => entry.Item1.ContainsValue(r)).Item2;
        GiftData data = m_giftDatas[chosenIndex];
        // Suitcase rewards are rerolled recursively up to 200 times; after that the gift with the
        // highest weight is returned, the earliest one on ties because the comparison is strict.
        if (data.reward.Type == RewardType.addToSuitcases)
        {
            if (triedTimes < 200)
                return RandomizeGift(triedTimes + 1);
            else
            {
                //return data with the biggest value in the rand list
                int maxWeight = 0;

                //need to set to *something* otherwise we'd get a compiler error that points to this
                GiftData forcedData = data;
                for (int i = 0; i < m_giftDatas.Count; i++)
                {
                    if (m_giftDatas[i].weight > maxWeight)
                    {
                        forcedData = m_giftDatas[i];
                        maxWeight = forcedData.weight;
                    }
                }
                return forcedData;
            }
        }
        else
            return m_giftDatas[chosenIndex];
    }

    public List<string> GetDevGifts()
    {
        // Returns the service's own list instance, so changes made by callers show up here.
        return m_devGiftData;
    }

    /// <summary>
    /// A null object yields an empty list; otherwise each element's str value is taken in order.
    /// </summary>
    public static List<string> JSONToDevGiftIDs(JSONObject obj)
    {
        List<string> ids = new List<string>();
        if (obj != null)
        {
            for (int i = 0; i < obj.Count; i++)
            {
                ids.Add(obj[i].str);
            }
        }
        return ids;
    }
}
