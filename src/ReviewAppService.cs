/*
 * Decides when to offer an app-review prompt. Init runs after injection: the first time a new app
 * version is seen it sets the review state to Pending, unless the player chose NeedsImprovement,
 * and then builds two streams from that state. ReviewGame and NeedsImprovement change the state,
 * and the change flows through isReviewPending into ReadyForReview.
 */
using System;
using Zenject;
using UnityEngine;
using UniRx;

public class ReviewAppService
{
    [Inject]
    private BaseData Data;
    [Inject("Root")]
    private GameObject root;
    [Inject]
    private GameSettings settings;
    public ReadOnlyReactiveProperty<bool> ReadyForReview;

    [Inject]
    private ConnectivityService connectivityService;
    public IObservable<bool> isReviewPending;
    [PostInject]
    public void Init()
    {
        var currentVersion = Application.version;
        // Any difference in the version string counts as new, e.g. a stored "1.2" against a
        // current "1.3" resets the state to Pending.
        if (this.Data.LastVersionReviewed.CompareTo(currentVersion) != 0)
        {
            if (this.Data.ReviewState.Value != BaseData.ReviewStates.NeedsImprovement)
            {
                this.Data.ReviewState.Value = BaseData.ReviewStates.Pending;
            }
            this.Data.LastVersionReviewed = currentVersion;
        }

        isReviewPending = Data.ReviewState.Select((state) => state == BaseData.ReviewStates.Pending);
        // CombineLatest emits only after both sources have produced a value, and the result is
        // true only while online and pending.
        ReadyForReview = connectivityService.InternetConnectionAvailable.CombineLatest(isReviewPending, (online, pending) => !online ? false : pending).ToReadOnlyReactiveProperty();
    }

    public void ReviewGame()
    {
        this.Data.ReviewState.Value = BaseData.ReviewStates.Reviewed;
        this.Data.HasReviewed.Value = true;
        XPromoPlugin.openAppStore("BUILDAWAY");
    }

    public void NeedsImprovement()
    {
        this.Data.ReviewState.Value = BaseData.ReviewStates.NeedsImprovement;
    }
}
