/*
 * Decides when to ask the player for an app review and what the popup says. After injection, Init
 * picks the description key from HasReviewed. It opens the review popup when the erected-building
 * count hits a trigger point while the review service reports it is ready. ReviewGame and
 * NeedsImprovement pass the player's choice to the service.
 */
using UnityEngine;
using Zenject;
using System;
using UniRx;
using Big;
using UnityEngine.UI;

public class ReviewPopupManager : MonoBehaviour {

    [Inject] private GameService game;
    [Inject] private LocalizationService loc;
    [Inject] private ReviewAppService reviewService;
    [Inject] private BaseData Data;
    [Inject] private UIState uiState;

    public GameObject ReviewMenu;
    public Text ReviewText;


    public ReadOnlyReactiveProperty<bool> GameReviewTrigger;

    private string NewReview = "HUD.Popups.ReviewPopup.PopupTable.EntryContent.DescriptionText.firstTimeDesc";
    private string UpdateReview = "HUD.Popups.ReviewPopup.PopupTable.EntryContent.DescriptionText.updateDesc";

    [PostInject]
    private void Init() {

        Data.HasReviewed.Select(b => !b ? loc.Text(NewReview) : loc.Text(UpdateReview)).SubscribeToText(ReviewText).AddTo(this);

        // Skip(1) ignores the value current at subscription. With a first number of 5 and a delay
        // of 3, the trigger is true at 5, 8 and 11.
        GameReviewTrigger = game.Player.BuildingsErected.Skip(1).Select(erections=>erections >= game.settings.FirstPrestigeNumberForReview && (erections - game.settings.FirstPrestigeNumberForReview) % (game.settings.DelayInPrestigesForReview) == 0).ToReadOnlyReactiveProperty();
        // CombineLatest can also fire when ReadyForReview turns true while the trigger is still
        // true.
        GameReviewTrigger.CombineLatest(reviewService.ReadyForReview, (reviewTriggered, reviewReady) => reviewTriggered && reviewReady ).Where(showPopup => showPopup).Subscribe(_=>ShowReviewPopUp()).AddTo(this);
    }

    public void ShowReviewPopUp() {
        uiState.MenuOpen.Value = Menu.ReviewPopup;
    }

    public void ReviewGame() {
         reviewService.ReviewGame();
    }

    public void NeedsImprovement() {
         reviewService.NeedsImprovement();
    }

}
