/*
 * Starts ads for three placements through AdService and, from Start onward, mirrors outcomes into
 * UI and player state. Failed or skipped ads for those placements go to the UI's failed-ads
 * stream. Every finished ad, whatever its placement, updates the player's counters and history.
 * Both subscriptions end with this component through AddTo(this).
 */
using System;
using ModestTree;
using UniRx;
using UnityEngine;
using Zenject;

public class AdManager : MonoBehaviour
{
    [Inject] private AdService ads;
    [Inject] private GameService game;
    [Inject] private PlayerData player;
    [Inject] private UIState uiState;
    [Inject] private TaxbreakRunner taxbreakRunner;
    [Inject] private TimeService timeService;

    public void ShowCarnivalAd() => ads.ShowAd(AdPlacement.carnival);
    public void ShowTaxbreakAd() => ads.ShowAd(AdPlacement.taxbreak);

    public void ShowDailyDoubleAd() => ads.ShowAd(AdPlacement.dailydouble);

    private void Start()
    {
        // Only these three placements reach the UI, so failures from other placements stay silent
        // here.
        ads.AdsFailed
            .Where(f => f.placement == AdPlacement.carnival || f.placement == AdPlacement.taxbreak || f.placement == AdPlacement.dailydouble)
            .Where(f => f.result == AdService.V2PShowResult.Skipped || f.result == AdService.V2PShowResult.Failed)
            .Subscribe(f => uiState.FailedAds.OnNext(f.result))
            .AddTo(this);

        ads.AdsWatched.Subscribe(watched =>
        {
            game.Player.AdsInSession++;

            game.Player.AdsInLifetime++;

            // Each entry records the placement and the time from timeService in ticks.
            game.Player.AdsWatched.Add(new AdHistory
            {
                placement = watched.placement,
                time = timeService.NowTicks()
            });
        }).AddTo(this);
    }


}
