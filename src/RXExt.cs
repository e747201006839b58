using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// The game's own Rx, LINQ and GameObject helpers. And is not generic, so it binds ahead of
/// System.Reactive's join-pattern And even where both are in scope.
/// </summary>
public static class RXExt
{
	public static IEnumerable<T> Yield<T>(T item)
	{
		yield return item;
	}

	public static IDisposable SubscribeToActive(this IObservable<bool> source, GameObject target)
		=> source.Subscribe(target.SetActive);

	/// <summary>
	/// Stops at the first value after the target is destroyed.
	/// </summary>
	public static IDisposable SubscribeToActiveUntilNull(this IObservable<bool> source, GameObject target)
		=> source.TakeWhile(_ => target != null).Subscribe(target.SetActive);

	/// <summary>
	/// The latest values of both, ANDed; emits once each side has a value.
	/// </summary>
	public static IObservable<bool> And(this IObservable<bool> left, IObservable<bool> right)
		=> left.CombineLatest(right, (l, r) => l && r);

	/// <summary>
	/// The value before each new one: from the second value on, emits the one it replaces.
	/// </summary>
	public static IObservable<T> Previous<T>(this IObservable<T> source)
		=> Observable.Create<T>(o =>
		{
			var has = false;
			var last = default(T);
			return source.Subscribe(v =>
			{
				var previous = last;
				last = v;
				if (has) o.OnNext(previous);
				has = true;
			}, o.OnError, o.OnCompleted);
		});

	/// <summary>
	/// An exception thrown by a downstream observer ends the stream with OnError instead of
	/// unwinding into the source.
	/// </summary>
	public static IObservable<T> CatchObserverErrors<T>(this IObservable<T> source) => new ObserverErrorCatcher<T>(source);

	/// <summary>
	/// Hands the observer to the source itself, not wrapped by Observable.Create, whose wrapper
	/// would stop the observer when it throws and so drop the OnError.
	/// </summary>
	class ObserverErrorCatcher<T> : IObservable<T>
	{
		readonly IObservable<T> source;

		public ObserverErrorCatcher(IObservable<T> source) { this.source = source; }

		public IDisposable Subscribe(IObserver<T> observer) => source.Subscribe(v =>
		{
			try { observer.OnNext(v); }
			catch (Exception e) { observer.OnError(e); }
		}, observer.OnError, observer.OnCompleted);
	}

	public static T LastOr<T>(this IEnumerable<T> items, Func<T> fallback)
		=> items.LastOr(_ => true, fallback);

	public static T LastOr<T>(this IEnumerable<T> items, Func<T, bool> predicate, Func<T> fallback)
	{
		var found = items.Where(predicate).ToList();
		return found.Count > 0 ? found[found.Count - 1] : fallback();
	}

	public static T FirstOr<T>(this IEnumerable<T> items, Func<T, bool> predicate, Func<T> fallback)
	{
		foreach (var item in items)
			if (predicate(item)) return item;
		return fallback();
	}

	public static HashSet<T> ToSet<T>(this IEnumerable<T> items) => new HashSet<T>(items);

	public static void DoEach<T>(this IEnumerable<T> items, Action<T> action)
	{
		foreach (var item in items) action(item);
	}

	/// <summary>
	/// Deactivates the object at once, so its OnDisable listeners hear of it and it leaves the view
	/// in this frame, then destroys it at the end of the frame.
	/// </summary>
	public static void DestroyAndNotify(this GameObject go)
	{
		go.SetActive(false);
		UnityEngine.Object.Destroy(go);
	}

	public static void DestroyAndNotifyChildren(this GameObject go)
		=> go.Children().ToList().DoEach(child => child.DestroyAndNotify());

	/// <summary>
	/// The units of a held button: 1 on the press, then the hold's units as they come (see
	/// OnButtonHeldEventsAsObservable). Without a curve the hold repeats 2 times a second at first
	/// and 30 times a second after one second.
	/// </summary>
	public static IObservable<long> OnButtonHeldAsObservable(this Button button, AnimationCurve curve = null)
		=> button.OnButtonHeldEventsAsObservable(f => f.AnimationCurveObservable(curve ?? AnimationCurve.Linear(0f, 2f, 1f, 30f)))
			.Where(e => e.isDownOrHold())
			.Select(e => e.Amount);

	/// <summary>
	/// Each press of the interactable button gives a Down event (Amount 1), then while it is held
	/// Hold events, then an Up event when it is released or left (or turns inactive). curveFn turns
	/// the seconds held, one value a frame, into a rate in units per second; the rate is summed
	/// over the frames, and each frame where it adds up to whole units gives a Hold with that many,
	/// so a curve from 5 to 1000 over ten seconds gives 5 units a second at first and 1000 a second
	/// after ten seconds. A quick tap gives only Down and Up. Nothing is emitted while the button
	/// is not interactable.
	/// </summary>
	public static IObservable<ButtonHoldEvent> OnButtonHeldEventsAsObservable(this Button button, Func<IObservable<float>, IObservable<float>> curveFn)
		=> button.OnPointerDownAsObservable().Where(_ => button.interactable).SelectMany(_ =>
		{
			var start = Time.unscaledTime;
			var released = button.OnPointerUpAsObservable().Select(e => true).Merge(button.OnPointerExitAsObservable().Select(e => true));
			var held = Observable.EveryUpdate()
				.TakeUntil(released)
				.TakeWhile(f => button.isActiveAndEnabled)
				.Select(f => Time.unscaledTime - start);
			var holds = curveFn(held)
				.Scan(0f, (units, rate) => units - (float)Math.Floor(units) + rate * Time.unscaledDeltaTime)
				.Where(units => units >= 1f && button.interactable)
				.Select(units => new ButtonHoldEvent { Type = ButtonHoldType.Hold, Amount = (long)units });
			return Observable.Return(new ButtonHoldEvent { Type = ButtonHoldType.Down })
				.Concat(holds)
				.Concat(Observable.Return(new ButtonHoldEvent { Type = ButtonHoldType.Up }));
		});

	/// <summary>
	/// The curve's value at each time given: with held seconds in, the rate for that moment of the
	/// hold.
	/// </summary>
	public static IObservable<float> AnimationCurveObservable(this IObservable<float> times, AnimationCurve curve)
		=> times.Select(curve.Evaluate);

	/// <summary>
	/// True on each press of the button and each time a pointer enters it, so a finger swept
	/// across several buttons triggers each one.
	/// </summary>
	public static IObservable<bool> ButtonDownsOrEnters(this Button button)
		=> button.OnPointerDownAsObservable().Select(e => true).Merge(button.OnPointerEnterAsObservable().Select(e => true));
}
