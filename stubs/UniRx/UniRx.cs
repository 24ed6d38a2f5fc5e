// Stand-in for UniRx: the reactive properties, subjects and main-thread operators the program calls, on System.Reactive.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    /// <summary>Delivers to the main thread's SynchronizationContext, which the engine pumps once a frame.</summary>
    public static class MainThreadDispatcher
    {
        static SynchronizationContext s_Context;

        /// <summary>
        /// Captures the SynchronizationContext current on the calling thread, or the engine host's
        /// when there is none; in UniRx the dispatcher is instead a MonoBehaviour that runs its
        /// queued work in Update.
        /// </summary>
        public static void Initialize() => s_Context = SynchronizationContext.Current ?? EngineHost.mainThreadContext;

        internal static SynchronizationContext Context => s_Context ?? EngineHost.mainThreadContext;
    }

    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        static readonly IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
        readonly System.Reactive.Subjects.Subject<T> changed = new System.Reactive.Subjects.Subject<T>();
        T value;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; HasValue = true; }

        public bool HasValue { get; private set; }

        /// <summary>Setting a different value notifies the subscribers.</summary>
        public T Value
        {
            get => value;
            set
            {
                if (HasValue && comparer.Equals(this.value, value)) return;
                this.value = value;
                HasValue = true;
                changed.OnNext(value);
            }
        }

        /// <summary>The subscriber first gets the current value, then each change.</summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (HasValue) observer.OnNext(value);
            return changed.Subscribe(observer);
        }

        public void Dispose() => changed.OnCompleted();
        public override string ToString() => value?.ToString() ?? "null";
    }

    public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public sealed class BehaviorSubject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        readonly System.Reactive.Subjects.BehaviorSubject<T> inner;

        public BehaviorSubject(T defaultValue) { inner = new System.Reactive.Subjects.BehaviorSubject<T>(defaultValue); }

        public T Value => inner.Value;
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public static class ObservableExtensions
    {
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source.ObserveOn(MainThreadDispatcher.Context);
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the component's object is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            // Unlike UniRx, which disposes the subscription at once when the component is null or
            // its trigger has already run OnDestroy, this stub only adds it to the list, so a
            // subscription added after OnDestroy is never disposed.
            var trigger = component.gameObject.GetComponent<ObservableDestroyTrigger>() ?? component.gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.disposables.Add(disposable);
            return disposable;
        }
    }

    public class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly List<IDisposable> disposables = new List<IDisposable>();

        void OnDestroy()
        {
            foreach (var d in disposables) d.Dispose();
            disposables.Clear();
        }
    }
}

namespace UniRx
{
    /// <summary>UniRx's Subscribe overloads (System.Reactive's stay inside the stand-in).</summary>
    public static class SubscribeExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);
    }
}
