/*
 * Runs one inbox row for a received gift, from display through opening to cleanup. Setup shows the
 * sender and a cached 120×120 picture, except for Dev gifts. OpenOne and OpenAll both go through
 * Open, which sets GiftingService.BlockingState. Dev gifts open locally after a delay. Other gifts
 * need connectivity and a successful FacebookService consume. GiveReward publishes GiftOpened, and
 * an animation event then calls AnimationEndCallback. That callback may gift back or release the
 * block, then frees the picture and reports the sender ID. When opening all, this item never
 * releases the block itself.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GiftMenuItem : MonoBehaviour
{
    public Animator Animator;

    [Inject] private FacebookService facebook;
    [Inject] private ConnectivityService connection;
    [Inject] private LocalizationService loc;
    [Inject] private TimeService timeService;
    [Inject] private GiftingService gifting;
    [Inject] private UIState uiState;
    [Inject] private GameService game;

    public bool Opening;
    public bool FailedToOpen;
    public Text Name;
    public Image ProfilePicture;
    public Transform SlerpTransform;
    public Gift Gift;
    public SlerpManager SlerpManager;

    /// <summary>
    /// True while this item is part of an open-all pass. It stops the item from releasing
    /// BlockingState or gifting back.
    /// </summary>
    private bool m_openingAll;
    /// <summary>
    /// Owned by this item and destroyed either in AnimationEndCallback or in OnDestroy.
    /// </summary>
    private Texture2D m_ProfilePicTex;

    public int SeedParticleAmount = 10;

    public void Setup(Gift g, SlerpManager slerp)
    {
        Gift = g;
        SlerpManager = slerp;
        m_openingAll = false;
        Opening      = false;
        FailedToOpen = false;
        // Dev gifts have no sender to show, so the name and picture stay as set in the prefab.
        if (Gift.SenderType != GiftSenderType.Dev)
        {
            Name.text = g.FromName;

            m_ProfilePicTex = SaveLoad.LoadPNGAsTexture2D(g.FromID + ".png", 120, 120);

            // The loaded picture is used only if it is exactly 120×120; otherwise the prefab
            // sprite stays.
            if (m_ProfilePicTex != null && m_ProfilePicTex.height == 120 && m_ProfilePicTex.width == 120)
                ProfilePicture.sprite = Sprite.Create(m_ProfilePicTex, new Rect(0, 0, 120, 120), new Vector2(0.5f, 0.5f));
        }
    }

    //open all calls open with a parameter
    public void OpenAll()
    {
        m_openingAll = true;
        Open(GiftOpenType.OpenAll);
    }

    public void OpenOne()
    {
        m_openingAll = false;
        Open(GiftOpenType.OpenOne);
    }

    private void Open(GiftOpenType openType)
    {
        Opening = true;
        gifting.BlockingState.Value = true;
        if (Gift.SenderType == GiftSenderType.Dev)
        {
            Animator.SetTrigger("ShakeGift");
            // AddTo(this) drops the delayed reward if the item is destroyed during the 1.5
            // seconds.
            Observable
                .Return(true)
                .Delay(TimeSpan.FromSeconds(1.5))
                .Take(1)
                .Subscribe(_ => GiveReward(openType))
                .AddTo(this);
        }
        else
        {
            // When offline, it fails at once without the shake animation.
            if (!connection.InternetConnectionAvailable.Value)
            {
                ErrorInConsumingGift();
                return;
            }
            
            Animator.SetTrigger("ShakeGift");
            // The subscription is made before ConsumeGifts is called so an immediate result is not
            // missed. Skip(1) discards the first emission after subscribing, and Take(1) ends it
            // after the next one.
            facebook.GiftsConsumed
                .Skip(1)
                .Take(1)
                .Subscribe(success =>
                {
                    if (success) GiveReward(openType);
                    else ErrorInConsumingGift();
                })
                .AddTo(this);

            facebook.ConsumeGifts(Gift.GiftIDs);
        }
    }

    private void GiveReward(GiftOpenType openType)
    {
        if (Gift.data.reward.Type == RewardType.addToHours || Gift.data.reward.Type == RewardType.addToDays)
            Animator.SetTrigger("OpenTimeGift");
        else Animator.SetTrigger("OpenGift");
        
        // Assigning a new GiftOpened object each time means Value changes on every open.
        gifting.GiftOpened.Value = new GiftOpened
        {
            Gift = Gift,
            OpenType = openType,
            ReceivedIn = "Inbox",
            SlerpManager = SlerpManager,
            SlerpTransform = SlerpTransform
        };
    }

    /// <summary>
    /// A notification appears only when offline; other consume failures just reset the animation.
    /// BlockingState is released only for a single open, and the item is marked FailedToOpen.
    /// </summary>
    private void ErrorInConsumingGift()
    {
        Animator.SetTrigger("Normal");
        if (!connection.InternetConnectionAvailable.Value)
            uiState.Notifications.OnNext(loc.Text("CODE.GenericConnectionError.Text"));
        if (!m_openingAll)
            gifting.BlockingState.Value = false;
        Opening = false;
        FailedToOpen = true;
    }

    //called at animation event done playing in the inspector
    public void AnimationEndCallback()
    {
        // Only single opens can gift back. For a non-Dev gift from a known friend, the gift is
        // returned only once the cooldown has passed since that friend's GiftTimeStamp, measured
        // in ticks. For example, 10 hours against an 86400-second cooldown gives 36000 < 86400, so
        // the block is just released. Debug builds skip the cooldown. On the gift-back path,
        // releasing BlockingState is left to GiftBack.
        if (!m_openingAll)
        {
            FBPlayer friend;
            if (Gift.SenderType != GiftSenderType.Dev && game.Player.FBPlayers.TryGetValue(Gift.FromID, out friend))
            {
                TimeSpan ts = new TimeSpan(timeService.NowTicks() - friend.GiftTimeStamp);
                if (ts.TotalSeconds >= game.settings.GiftSendCooldown || game.settings.DebugBuild)
                    gifting.GiftBack(Gift.FromID, GiftSendType.ReciprocatedFromOpenOne);
                else gifting.BlockingState.Value = false;
            }
            else gifting.BlockingState.Value = false;
        }
        Opening = false;
        if (m_ProfilePicTex != null)
            Destroy(m_ProfilePicTex);
        // Force-notify so a second gift from the same sender still reports its ID.
        gifting.GiftOpenedFromID.SetValueAndForceNotify(Gift.FromID);
    }

    //an item destroyed unopened, as on a refresh or a logout, frees its picture here
    void OnDestroy()
    {
        if (m_ProfilePicTex != null)
            Destroy(m_ProfilePicTex);
    }
}
