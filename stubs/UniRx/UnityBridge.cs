// Stand-in for UniRx's Unity bridge: AddTo and lifetime triggers, the coroutine runner, UI bindings, ObservableWWW, and UniRx.Triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    // Hidden component that UniRx adds to a GameObject: disposes what was added to it when the object is destroyed,
    // and passes on its enable, disable and pointer messages. Its state is not copied by Instantiate.
    internal sealed class ObservableTrigger : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [NonSerialized] bool ended;
        [NonSerialized] List<IDisposable> disposables = new List<IDisposable>();
        [NonSerialized] Dictionary<string, object> streams = new Dictionary<string, object>();

        // The trigger of a live object, added on first use; null when the object is gone.
        internal static ObservableTrigger Of(GameObject go)
        {
            if (go == null) return null;
            var t = go.GetComponent<ObservableTrigger>();
            return t != null ? t : go.AddComponent<ObservableTrigger>();
        }

        internal static IObservable<Unit> Destroyed(GameObject go)
        {
            var t = Of(go);
            return t == null || t.ended ? Rx.Return(Unit.Default) : t.Stream<Unit>("OnDestroy");
        }

        internal static void AddTo(IDisposable disposable, GameObject go)
        {
            var t = Of(go);
            if (t == null || t.ended) disposable.Dispose();
            else t.disposables.Add(disposable);
        }

        internal IObservable<T> Stream<T>(string message)
        {
            object s;
            if (!streams.TryGetValue(message, out s)) streams[message] = s = new System.Reactive.Subjects.Subject<T>();
            return (IObservable<T>)s;
        }

        void Raise<T>(string message, T value)
        {
            object s;
            if (streams.TryGetValue(message, out s)) ((System.Reactive.Subjects.Subject<T>)s).OnNext(value);
        }

        void OnEnable() { Raise("OnEnable", Unit.Default); }
        void OnDisable() { Raise("OnDisable", Unit.Default); }

        void OnDestroy()
        {
            if (ended) return;
            ended = true;
            var list = disposables;
            disposables = new List<IDisposable>();
            foreach (var d in list) d.Dispose();
            object s;
            // Only the OnDestroy stream completes here; the enable, disable and pointer streams
            // stay open, while UniRx's triggers complete their streams when the object is
            // destroyed.
            if (streams.TryGetValue("OnDestroy", out s)) { var d = (System.Reactive.Subjects.Subject<Unit>)s; d.OnNext(Unit.Default); d.OnCompleted(); }
        }

        public void OnPointerClick(PointerEventData eventData) { Raise("OnPointerClick", eventData); }
        public void OnPointerDown(PointerEventData eventData) { Raise("OnPointerDown", eventData); }
        public void OnPointerUp(PointerEventData eventData) { Raise("OnPointerUp", eventData); }
    }

    // Runs coroutines on a hidden GameObject kept across scene loads.
    internal static class CoroutineRunner
    {
        static MonoBehaviour runner;

        internal static void Start(IEnumerator routine)
        {
            if (runner == null)
            {
                var go = new GameObject("UniRxCoroutineRunner");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<ObservableTrigger>();
            }
            runner.StartCoroutine(routine);
        }
    }

    public static class DisposableExtensions
    {
        // Disposes the subscription when the GameObject is destroyed (at once if it already is).
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            ObservableTrigger.AddTo(disposable, gameObject);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            ObservableTrigger.AddTo(disposable, gameObjectComponent == null ? null : gameObjectComponent.gameObject);
            return disposable;
        }
    }

    public static class UnityUIComponentExtensions
    {
        /// <summary>
        /// A null value writes an empty string here, while UniRx calls ToString on the value and so
        /// throws on null.
        /// </summary>
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text) { return source.Subscribe(x => text.text = "" + x); }
        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable) { return source.Subscribe(x => selectable.interactable = x); }

        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return Rx.Create<Unit>(o =>
            {
                UnityEngine.Events.UnityAction h = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(h);
                return System.Reactive.Disposables.Disposable.Create(() => button.onClick.RemoveListener(h));
            });
        }
    }

    // HTTP through the engine's WWW: the request starts on subscribe; the finished WWW comes once, or an error.
    public static class ObservableWWW
    {
        public static IObservable<WWW> GetWWW(string url)
        {
            return Fetch(() => new WWW(url));
        }

        public static IObservable<WWW> PostWWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            return Fetch(() => new WWW(url, postData, headers));
        }

        static IObservable<WWW> Fetch(Func<WWW> request)
        {
            return Rx.Create<WWW>(o =>
            {
                var www = request();
                return MainThreadScheduler.Instance.Add(double.MinValue, 0, () =>
                {
                    if (!www.isDone) return true;
                    if (!string.IsNullOrEmpty(www.error)) o.OnError(new WWWErrorException(www));
                    else { o.OnNext(www); o.OnCompleted(); }
                    return false;
                });
            });
        }
    }

    public class WWWErrorException : Exception
    {
        public WWW WWW { get; private set; }
        public WWWErrorException(WWW www) : base(www.error) { WWW = www; }
        public override string ToString() { return string.IsNullOrEmpty(WWW.text) ? Message : Message + " " + WWW.text; }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject) { return Stream<Unit>(gameObject, "OnEnable"); }
        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject) { return Stream<Unit>(gameObject, "OnDisable"); }
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this Component component) { return Stream<PointerEventData>(component, "OnPointerClick"); }
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) { return Stream<PointerEventData>(component, "OnPointerDown"); }
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) { return Stream<PointerEventData>(component, "OnPointerUp"); }
        // The host never moves the pointer onto or off an object: enter and exit never come.
        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this Component component) { return Stream<PointerEventData>(component, "OnPointerEnter"); }
        public static IObservable<PointerEventData> OnPointerExitAsObservable(this Component component) { return Stream<PointerEventData>(component, "OnPointerExit"); }

        static IObservable<T> Stream<T>(Component component, string message) { return Stream<T>(component == null ? null : component.gameObject, message); }

        // Nothing comes from an object that is gone.
        static IObservable<T> Stream<T>(GameObject gameObject, string message)
        {
            var t = ObservableTrigger.Of(gameObject);
            return t == null ? Rx.Empty<T>() : t.Stream<T>(message);
        }
    }
}
