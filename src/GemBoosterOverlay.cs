/*
 * Shows an overlay for one reward type each time a booster purchase is published, and fills in its
 * amount text. The overlay hides again 2.1 seconds later. It also hides at once when a booster of
 * another type is bought.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GemBoosterOverlay : MonoBehaviour
{
    [Inject]
    private GemBoosterService gemBoosterService;
    [Inject]
    private LocalizationService Localization;

    [SerializeField]
    private RewardType BoosterType;

    [SerializeField]
    private Text DescText;

    [SerializeField]
    private string DescLocKey;

    [PostInject]
    protected void Init()
    {
        gemBoosterService.GemBoosterPurchased
            .Where(booster => booster.Type == BoosterType)
            .Subscribe(booster => SetupText(booster))
            .AddTo(this);

        // Every purchase drives visibility, so buying a different type hides this overlay
        // immediately.
        gemBoosterService.GemBoosterPurchased
            .Select(booster => booster.Type == BoosterType)
            .Subscribe(active => gameObject.SetActive(active))
            .AddTo(this);

        // Each matching purchase schedules its own hide, so an earlier purchase's timer can hide
        // the overlay shown by a later one within the 2.1 seconds.
        gemBoosterService.GemBoosterPurchased
            .Where(booster => booster.Type == BoosterType)
            .Delay(TimeSpan.FromSeconds(2.10))
            .Subscribe(_ => gameObject.SetActive(false))
            .AddTo(this);
    }

    private void SetupText(Reward r)
    {
        DescText.text = Localization.Text(DescLocKey, r.Amount.ToString());
    }

}
