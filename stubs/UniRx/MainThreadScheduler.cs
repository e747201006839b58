// Stand-in for UniRx's main-thread scheduler and frame dispatcher: one queue run from Engine.Tick on game time and frame counts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    internal sealed class MainThreadScheduler : IScheduler, ISchedulerPeriodic, IServiceProvider
    {
        internal static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        // Time.time is a float: a due time within a millisecond counts as reached, so a 1 s interval ticks on the 60th frame.
        const double Slack = 1e-3;

        internal sealed class Item : IDisposable
        {
            public double Due; public int Frame, Tick; public Func<bool> Step; public bool Cancelled;
            public void Dispose() { Cancelled = true; }
        }

        readonly List<Item> items = new List<Item>();
        int tick;

        MainThreadScheduler() { Engine.Tick += Run; }

        static double GameTime { get { return Time.time; } }

        // Runs each item whose time and frame have come, in due order, each at most once a tick; items that come due
        // while it runs (an Rx operator's zero-delay step) run in the same tick, up to a bound on the passes.
        void Run()
        {
            tick++;
            for (int pass = 0; pass < 100; pass++)
            {
                double now = GameTime + Slack;
                int frame = Time.frameCount;
                var due = items.Where(x => !x.Cancelled && x.Tick != tick && x.Due <= now && x.Frame <= frame).OrderBy(x => x.Due).ToList();
                if (due.Count == 0) break;
                foreach (var i in due)
                {
                    if (i.Cancelled) continue;
                    i.Tick = tick;
                    bool keep = false;
                    try { keep = i.Step(); }
                    catch (Exception e) { Debug.LogException(e); }
                    if (!keep) i.Cancelled = true;
                }
            }
            items.RemoveAll(x => x.Cancelled);
        }

        internal Item Add(double due, int frame, Func<bool> step)
        {
            var i = new Item { Due = due, Frame = frame, Step = step };
            items.Add(i);
            return i;
        }

        // Runs the action once, frameCount frames after the current one.
        internal IDisposable AfterFrames(int frameCount, Action action)
        {
            return Add(double.MinValue, Time.frameCount + frameCount, () => { action(); return false; });
        }

        // 0, 1, 2... first after dueFrames frames, then every periodFrames frames (once when periodFrames is 0).
        internal static IObservable<long> Frames(int dueFrames, int periodFrames)
        {
            return System.Reactive.Linq.Observable.Create<long>(o =>
            {
                long n = 0;
                Item item = null;
                item = Instance.Add(double.MinValue, Time.frameCount + dueFrames, () =>
                {
                    o.OnNext(n++);
                    if (periodFrames <= 0) { o.OnCompleted(); return false; }
                    item.Frame += periodFrames;
                    return true;
                });
                return item;
            });
        }

        public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(GameTime); } }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return At(GameTime, state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return At(GameTime + dueTime.TotalSeconds, state, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return At((dueTime - Epoch).TotalSeconds, state, action);
        }

        IDisposable At<TState>(double due, TState state, Func<IScheduler, TState, IDisposable> action)
        {
            var inner = new System.Reactive.Disposables.SingleAssignmentDisposable();
            var item = Add(due, 0, () => { inner.Disposable = action(this, state); return false; });
            return System.Reactive.Disposables.StableCompositeDisposable.Create(item, inner);
        }

        // Ticks on a fixed grid of game time (start + n * period); a long frame runs the ticks it passed.
        public IDisposable SchedulePeriodic<TState>(TState state, TimeSpan period, Func<TState, TState> action)
        {
            double p = period.TotalSeconds;
            Item item = null;
            item = Add(GameTime + p, 0, () =>
            {
                do { state = action(state); item.Due += p; }
                while (!item.Cancelled && p > 0 && item.Due <= GameTime + Slack);
                return true;
            });
            return item;
        }

        // Rx asks for the periodic scheduling here; its stopwatches read Now.
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(ISchedulerPeriodic) ? this : null;
        }
    }
}
