/*
 * Lets a subclass recycle its instances: Take gets one from a static pool, Dispose hands it back,
 * and the pool's overrides call the instance's OnTake and OnRelease.
 */
using System;
using System.Dynamic;

namespace AlvoVel{
    /// <summary>
    /// 可池化对象
    /// </summary>
    public abstract class PoolableObject<T> : IDisposable,IPoolableObject where T: class,IPoolableObject
    {
        
        /// <summary>
        /// Static fields exist once per closed generic type, so each T has its own pool.
        /// </summary>
        private static PoolableObjectPool pool = new PoolableObjectPool();

        public static T Take()
        {
            return pool.Take();
        }

        public virtual void OnTake()
        {

        }

        public virtual void OnRelease()
        {

        }

        public virtual void Dispose()
        {
            lock (pool)
            {
                // The double cast assumes the subclass is T itself, otherwise it throws
                // InvalidCastException.
                pool.Release((T)(object)this);
            }
        }

        private class PoolableObjectPool : AbsObjectPool<T> {
            protected override T OnCreate()
            {
                // T needs a public parameterless constructor.
                return Activator.CreateInstance<T>();
            }
            protected override void OnTake(T obj)
            {
                obj.OnTake();
            }

            protected override void OnRelease(T obj)
            {
                obj.OnRelease();
            }
        }

    }

}
