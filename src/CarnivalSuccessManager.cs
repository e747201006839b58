/*
 * After the carnival ends and a one-second delay passes, plays coin and gem fly-to-HUD animations
 * from two source objects, and keeps two text labels bound to the runner's money and gem counts.
 * Coin animations are capped at 7 and start 0.05 s apart; each claimed gem gets one animation,
 * started 0.1 s apart.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CarnivalSuccessManager : MonoBehaviour
{
    [Inject]
    private CarnivalRunner carnivalRunner;

    public SlerpManager CoinSlerps;
    public SlerpManager GemsSlerps;

    public Text CoinsCollected;
    public Text GemsCollected;

    public GameObject CoinsCollectedSource;
    public GameObject GemsCollectedSource;

    [PostInject]
    private void Init()
    {
        // TakeUntilDestroy ends the shared end stream when this component is destroyed, so both
        // animation chains stop with it.
        var success = carnivalRunner.CarnivalEnds.Delay(TimeSpan.FromSeconds(1)).TakeUntilDestroy(this);

        // The coin count comes from BigDouble.Min(7, MoneyCollected); with 3 coins, timers fire at
        // 0, 0.05 and 0.1 s.
        success.SelectMany(money => Enumerable.Range(0, (int)BigDouble.Min(7, carnivalRunner.MoneyCollected.Value).numerator)).SelectMany(i => Observable.Timer(TimeSpan.FromSeconds(i * 0.05)))
               .Subscribe(_ => CoinSlerps.SlerpFromHud(CoinsCollectedSource.transform.position));

        success.SelectMany(_ => Enumerable.Range(0, carnivalRunner.GemsClaimed.Value)).SelectMany(i => Observable.Timer(TimeSpan.FromSeconds(i * 0.1)))
               .Subscribe(_ => GemsSlerps.SlerpFromHud(GemsCollectedSource.transform.position));

        // Money is formatted through BigString with argument 2 before it reaches the label.
        carnivalRunner.MoneyCollected.Select(m => BigString.ToString(m, 2)).SubscribeToText(CoinsCollected).AddTo(this);

        carnivalRunner.GemsClaimed.SubscribeToText(GemsCollected).AddTo(this);
    }
}
