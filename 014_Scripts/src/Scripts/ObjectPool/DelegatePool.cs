/*
 * Object pool whose creation and lifecycle hooks come from assignable delegates instead of
 * overrides.
 */
using System;

namespace AlvoVel
{
    public class DelegatePool<T> : AbsObjectPool<T> where T : class
    {
        public Func<T> onCreate;
        public Action<T> onTake;
        public Action<T> onRelease;
        public Action<T> onDestroy;
        public Action onDispose;

        /// <summary>
        /// onCreate is called without a null check, so assign it before the pool is first filled;
        /// the other delegates are skipped when null.
        /// </summary>
        protected override T OnCreate() => onCreate();
        protected override void OnTake(T obj) => onTake?.Invoke(obj);
        protected override void OnRelease(T obj) => onRelease?.Invoke(obj);
        protected override void OnDestroy(T obj) => onDestroy?.Invoke(obj);
        protected override void OnDispose() => onDispose?.Invoke();
    }
}
