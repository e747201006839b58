// Stand-in for UniRx's reactive properties and collection: ReactiveProperty<T> (+ Int/Long/Float/Bool), ReadOnlyReactiveProperty<T>, ReactiveCollection<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    // Holds a value and notifies subscribers when it changes; a subscriber first gets the current value.
    // As in Unity, only the non-generic subclasses are serializable (Instantiate copies their value).
    public class ReactiveProperty<T> : IObservable<T>
    {
        static readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;

        T value;
        // False only for a property made from a source that has not produced a value yet: nothing to replay,
        // and the first value set always notifies.
        [NonSerialized] bool canPublishValueOnSubscribe = true;
        [NonSerialized] Exception error;
        [NonSerialized] System.Reactive.Subjects.Subject<T> publisher;

        public ReactiveProperty() : this(default(T)) { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        // Subscribes to source at once; without an initial value the property holds none until the source gives one.
        internal ReactiveProperty(IObservable<T> source, bool hasInitial, T initialValue)
        {
            value = initialValue;
            canPublishValueOnSubscribe = hasInitial;
            source.Subscribe(new SourceObserver(this));
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (canPublishValueOnSubscribe && comparer.Equals(this.value, value)) return;
                canPublishValueOnSubscribe = true;
                SetValueAndForceNotify(value);
            }
        }

        public void SetValueAndForceNotify(T value)
        {
            canPublishValueOnSubscribe = true;
            this.value = value;
            if (publisher != null) publisher.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (error != null) { observer.OnError(error); return System.Reactive.Disposables.Disposable.Empty; }
            if (publisher == null) publisher = new System.Reactive.Subjects.Subject<T>();
            var subscription = publisher.Subscribe(observer);
            if (canPublishValueOnSubscribe) observer.OnNext(value);
            return subscription;
        }

        public override string ToString() { return value == null ? "(null)" : value.ToString(); }

        // A source's error ends the property's subscribers; its completion keeps the last value.
        sealed class SourceObserver : IObserver<T>
        {
            readonly ReactiveProperty<T> parent;
            public SourceObserver(ReactiveProperty<T> parent) { this.parent = parent; }
            public void OnNext(T value) { parent.Value = value; }
            public void OnError(Exception e) { parent.error = e; if (parent.publisher != null) parent.publisher.OnError(e); }
            public void OnCompleted() { }
        }
    }

    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }
    [Serializable] public class LongReactiveProperty : ReactiveProperty<long> { public LongReactiveProperty() { } public LongReactiveProperty(long initialValue) : base(initialValue) { } }
    [Serializable] public class FloatReactiveProperty : ReactiveProperty<float> { public FloatReactiveProperty() { } public FloatReactiveProperty(float initialValue) : base(initialValue) { } }
    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool initialValue) : base(initialValue) { } }

    // The latest value of a source, read-only; equal values in a row notify once.
    public class ReadOnlyReactiveProperty<T> : IObservable<T>
    {
        readonly ReactiveProperty<T> inner;
        internal ReadOnlyReactiveProperty(IObservable<T> source, bool hasInitial, T initialValue)
        {
            inner = new ReactiveProperty<T>(source, hasInitial, initialValue);
        }
        public T Value { get { return inner.Value; } }
        public IDisposable Subscribe(IObserver<T> observer) { return inner.Subscribe(observer); }
    }

    public static class ReactivePropertyExtensions
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReactiveProperty<T>(source, false, default(T));
        }

        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source, T initialValue)
        {
            return new ReactiveProperty<T>(source, true, initialValue);
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source)
        {
            return new ReadOnlyReactiveProperty<T>(source, false, default(T));
        }

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source, T initialValue)
        {
            return new ReadOnlyReactiveProperty<T>(source, true, initialValue);
        }
    }

    // A Collection<T> that reports its count after every add, remove and clear.
    public class ReactiveCollection<T> : Collection<T>
    {
        readonly System.Reactive.Subjects.Subject<int> countChanged = new System.Reactive.Subjects.Subject<int>();

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection)) { }

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); countChanged.OnNext(Count); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); countChanged.OnNext(Count); }
        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0) countChanged.OnNext(Count);
        }

        // With notifyCurrentCount the current count comes first, on subscribe.
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            return notifyCurrentCount ? Rx.Defer(() => Rx.StartWith(countChanged, Count)) : countChanged;
        }
    }
}
