// Stand-in for UniRx's Observable: the operators the game calls, handed on to System.Reactive; time operators on game time, frame operators on engine frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public enum FrameCountType { Update }

    // A hot stream without replay.
    public sealed class Subject<T> : IObserver<T>, IObservable<T>
    {
        /// <summary>
        /// Only the observer and observable calls are passed on; UniRx's Subject also has Dispose
        /// and HasObservers, which this one lacks.
        /// </summary>
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) { inner.OnNext(value); }
        public void OnError(Exception error) { inner.OnError(error); }
        public void OnCompleted() { inner.OnCompleted(); }
        public IDisposable Subscribe(IObserver<T> observer) { return inner.Subscribe(observer); }
    }

    public sealed class BooleanDisposable : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }

    public static class Observable
    {
        static IScheduler Main { get { return MainThreadScheduler.Instance; } }

        // ---- factories ----
        public static IObservable<T> Return<T>(T value) { return Rx.Return(value); }
        public static IObservable<T> Never<T>() { return Rx.Never<T>(); }
        public static IObservable<T> Never<T>(T witness) { return Rx.Never<T>(); }
        public static IObservable<T> Empty<T>() { return Rx.Empty<T>(); }
        public static IObservable<int> Range(int start, int count) { return Rx.Range(start, count); }
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) { return Rx.Defer(observableFactory); }
        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Main); }
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, Main); }
        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) { return Rx.ToObservable(source); }

        // ---- frames and the application ----
        public static IObservable<long> EveryUpdate() { return MainThreadScheduler.Frames(0, 1); }
        public static IObservable<Unit> NextFrame() { return Rx.Select(MainThreadScheduler.Frames(1, 0), _ => Unit.Default); }
        public static IObservable<long> IntervalFrame(int intervalFrameCount) { return MainThreadScheduler.Frames(intervalFrameCount, intervalFrameCount); }
        /// <summary>
        /// frameCountType is ignored and only Update frames are counted, while UniRx also offers
        /// FixedUpdate and EndOfFrame and counts those frames instead.
        /// </summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType) { return MainThreadScheduler.Frames(dueTimeFrameCount, 0); }

        // Each value (and the completion) comes frameCount frames later; an error passes at once.
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount)
        {
            return Rx.Create<T>(o =>
            {
                var pending = new System.Reactive.Disposables.CompositeDisposable();
                Action<Action> later = a =>
                {
                    IDisposable d = null;
                    d = MainThreadScheduler.Instance.AfterFrames(frameCount, () => { pending.Remove(d); a(); });
                    pending.Add(d);
                };
                pending.Add(source.Subscribe(x => later(() => o.OnNext(x)), o.OnError, () => later(o.OnCompleted)));
                return pending;
            });
        }

        // true when the application pauses, false when it resumes.
        public static IObservable<bool> EveryApplicationPause()
        {
            return Rx.Create<bool>(o =>
            {
                Action<bool> h = o.OnNext;
                Engine.ApplicationPause += h;
                return System.Reactive.Disposables.Disposable.Create(() => Engine.ApplicationPause -= h);
            });
        }

        // Runs the coroutine: the first step at once, the rest on the engine's coroutines (AsyncOperation, Coroutine
        // and WaitUntil are waited for). Emits at every yield when publishEveryYield, and once at the end.
        public static IObservable<Unit> ToObservable(this IEnumerator coroutine, bool publishEveryYield = false)
        {
            return Rx.Create<Unit>(o =>
            {
                var cancel = new BooleanDisposable();
                var run = Wrap(coroutine, o, publishEveryYield, cancel);
                if (run.MoveNext()) CoroutineRunner.Start(Resume(run, cancel));
                return cancel;
            });
        }

        static IEnumerator Wrap(IEnumerator coroutine, IObserver<Unit> o, bool publishEveryYield, BooleanDisposable cancel)
        {
            while (!cancel.IsDisposed)
            {
                bool next;
                try { next = coroutine.MoveNext(); }
                catch (Exception e) { o.OnError(e); yield break; }
                if (!next) { o.OnNext(Unit.Default); o.OnCompleted(); yield break; }
                if (publishEveryYield) o.OnNext(Unit.Default);
                if (!cancel.IsDisposed) yield return coroutine.Current;
            }
        }

        static IEnumerator Resume(IEnumerator run, BooleanDisposable cancel)
        {
            yield return run.Current;
            while (!cancel.IsDisposed && run.MoveNext()) yield return run.Current;
        }

        // ---- operators handed on to System.Reactive ----
        public static IObservable<T> AsObservable<T>(this IObservable<T> source) { return Rx.AsObservable(source); }
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(source, selector); }
        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IEnumerable<TR>> selector) { return Rx.SelectMany(source, selector); }
        public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector) { return Rx.CombineLatest(left, right, selector); }
        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> source1, IObservable<T2> source2, IObservable<T3> source3, Func<T1, T2, T3, TR> selector) { return Rx.CombineLatest(source1, source2, source3, selector); }
        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources) { return Rx.CombineLatest(sources); }
        public static IObservable<TResult> Zip<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector) { return Rx.Zip(left, right, selector); }
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }
        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector) { return Rx.DistinctUntilChanged(source, keySelector); }
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) { return Rx.Skip(source, count); }
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) { return Rx.Take(source, count); }
        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.TakeWhile(source, predicate); }
        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) { return Rx.TakeUntil(source, other); }
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) { return Rx.StartWith(source, value); }
        public static IObservable<TAcc> Scan<T, TAcc>(this IObservable<T> source, TAcc seed, Func<TAcc, T, TAcc> accumulator) { return Rx.Scan(source, seed, accumulator); }
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) { return Rx.Switch(sources); }
        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds) { return Rx.Merge(Prepend(first, seconds)); }
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Merge(sources); }
        public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources) { return Rx.Merge(sources); }
        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds) { return Rx.Concat(Prepend(first, seconds)); }
        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> handler) where TException : Exception { return Rx.Catch(source, handler); }
        public static IObservable<T> Repeat<T>(this IObservable<T> source) { return Rx.Repeat(source); }
        // One subscription to the source, shared by every subscriber while any is subscribed.
        public static IObservable<T> Share<T>(this IObservable<T> source) { return Rx.RefCount(Rx.Publish(source)); }

        // Only errors of type TException are caught: the action runs and the stream completes.
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return Rx.Catch(source, (TException e) => { errorAction(e); return Rx.Empty<T>(); });
        }

        // The first value, then completion (an error if the source ends empty); not blocking.
        public static IObservable<T> First<T>(this IObservable<T> source) { return Rx.FirstAsync(source); }
        public static IObservable<T> Last<T>(this IObservable<T> source) { return Rx.LastAsync(source); }

        // The last value of every source, once all have completed.
        public static IObservable<T[]> WhenAll<T>(this IEnumerable<IObservable<T>> sources)
        {
            var list = new List<IObservable<T>>(sources);
            if (list.Count == 0) return Rx.Return(new T[0]);
            return Rx.Select(Rx.CombineLatest(list.ConvertAll(s => Rx.LastAsync(s))), l => new List<T>(l).ToArray());
        }

        // ---- time operators on game time ----
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, Main); }
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Throttle(source, dueTime, Main); }
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Timeout(source, dueTime, Main); }

        // ---- lifetime ----
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) { return Rx.TakeUntil(source, ObservableTrigger.Destroyed(target == null ? null : target.gameObject)); }
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target) { return Rx.TakeUntil(source, ObservableTrigger.Destroyed(target)); }

        static IObservable<T>[] Prepend<T>(IObservable<T> first, IObservable<T>[] rest)
        {
            var all = new IObservable<T>[rest.Length + 1];
            all[0] = first;
            rest.CopyTo(all, 1);
            return all;
        }
    }
}
