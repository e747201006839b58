/*
 * Gives a UTC clock shifted by UnbiasedTime's offset and a tick counter anchored to Unity's
 * unscaled time, re-anchored after injection, on the next frame, and one frame after each resume.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class TimeService
{
    [Inject("Root")]
    GameObject root;

    long zeroTicks;
    float zeroUnityTime;

    public TimeService()
    {
    }

    [PostInject]
    void Init()
    {
        SyncUnbiasedTime();

        //一秒待っても変わらず、そのままの周期で1秒後に雑に呼ばれるか微妙なので次フレームにも伝搬しておく
        Observable
            .NextFrame().Subscribe(_ => SyncUnbiasedTime())
            .AddTo(root);
        Observable
            .EveryApplicationPause()
            .Where(p => p != true)
            .DelayFrame(1)
            .Subscribe(_ => SyncUnbiasedTime())
            .AddTo(root);
    }

    public System.DateTime NowUTC()
    {
        return System.DateTime.UtcNow.AddSeconds(-1 * UnbiasedTime.Instance.timeOffset);
    }

    public long NowTicks()
    {
        // Anchor ticks plus elapsed unscaled seconds in ticks: anchored at 10.0 s, a read at 12.5
        // s adds 2.5 seconds' worth.
        return zeroTicks + System.Convert.ToInt64(((Time.unscaledTime - zeroUnityTime) * Utils.TicksInOneSec));
    }

    void SyncUnbiasedTime()
    {
        zeroTicks = NowUTC().Ticks;
        zeroUnityTime = Time.unscaledTime;
    }
}
