/*
 * Runs one friend row in the send-gift list. Setup shows the recipient's name and a cached 120×120
 * picture. Gift sets GiftingService.BlockingState, fails fast when offline, and otherwise waits
 * for FacebookService.GiftsSent's next emission after asking GiftingService to send. On success
 * GiftSent animates the row and records the send. The animation event then calls
 * AnimationEndCallback, which releases the block, frees the picture and reports the recipient ID.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SendGiftMenuItem : MonoBehaviour
{
    [Inject] private FacebookService facebook;
    [Inject] private ConnectivityService connection;
    [Inject] private LocalizationService loc;
    [Inject] private GiftingService gifting;
    [Inject] private UIState uiState;
    public Text Name;
    public Image ProfilePicture;
    public Animator Animator;

    public Gift GiftItm;

    public Texture2D m_ProfilePicTex;

    public void Setup(Gift g)
    {
        GiftItm = g;
        Name.text = g.ToName;

        m_ProfilePicTex = SaveLoad.LoadPNGAsTexture2D(g.ToID + ".png", 120, 120);

        // The loaded picture is used only if it is exactly 120×120; otherwise the prefab sprite
        // stays.
        if (m_ProfilePicTex != null && m_ProfilePicTex.height == 120 && m_ProfilePicTex.width == 120)
            ProfilePicture.sprite = Sprite.Create(m_ProfilePicTex, new Rect(0, 0, 120, 120), new Vector2(0.5f, 0.5f));
    }

    #region Gift Flow

    public void Gift()
    {
        gifting.BlockingState.Value = true;
        if (!connection.InternetConnectionAvailable.Value)
        {
            ErrorInSendingGift();
            return;
        }
        // Subscribed before SendGiftsFB so an immediate result is not missed. Skip(1) ignores the
        // first emission after subscribing, and Take(1) ends it after the next one.
        facebook.GiftsSent
            .Skip(1)
            .Take(1)
            .Subscribe(success =>
            {
                if (success) GiftSent(GiftSendType.SendToOne);
                else ErrorInSendingGift();
            })
            .AddTo(this);

        gifting.SendGiftsFB(GiftItm.ToID);
    }

    //Others might call this if the free gift is actually sent
    public void GiftSent(GiftSendType sendType)
    {
        if (sendType == GiftSendType.SendToOne)
            uiState.Notifications.OnNext(loc.Text("mailbox.ListItem.SentAFreeGift"));

        Animator.SetTrigger("OpenGift");
        gifting.GiftSentToPlayer(GiftItm.ToID);
        gifting.GiftSent.Value = new GiftSent(sendType, "FromMailbox");
    }

    /// <summary>
    /// BlockingState is always released here, while a notification appears only when offline.
    /// </summary>
    private void ErrorInSendingGift()
    {
        if (!connection.InternetConnectionAvailable.Value)
            uiState.Notifications.OnNext(loc.Text("CODE.GenericConnectionError.Text"));
        gifting.BlockingState.Value = false;
    }

    //Called from animation in unity
    public void AnimationEndCallback()
    {
        gifting.BlockingState.Value = false;
        if (m_ProfilePicTex != null)
            Destroy(m_ProfilePicTex);
        // Force-notify so repeated sends to the same ID are still reported.
        gifting.GiftSentToID.SetValueAndForceNotify(GiftItm.ToID);
    }

    #endregion

    //an item destroyed unsent, as on a refresh or a logout, frees its picture here
    void OnDestroy()
    {
        if (m_ProfilePicTex != null)
            Destroy(m_ProfilePicTex);
    }
}
