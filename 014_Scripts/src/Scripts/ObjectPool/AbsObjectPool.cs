/*
 * Keeps a stack of reusable objects of type T. The stack is filled on the first Take or on an
 * explicit Prepare. Objects are handed out and taken back under a lock on the pool instance.
 * Subclasses create objects through OnCreate and may hook taking, releasing, destroying and
 * disposing. Dispose destroys what the pool still holds and resets it, so the next Take rebuilds
 * it.
 */
using System;
using System.Collections.Generic;

namespace AlvoVel
{
    public abstract class AbsObjectPool<T> : IDisposable
    {
        /// <summary>
        /// 처음 Pool을 불러올 때 할당하는 오브젝트 수
        /// </summary>
        public int initializeCount = 10;
        /// <summary>
        /// 모든 오브젝트가 사용될 경우 추가로 할당하는 숫자
        /// </summary>
        public int increaseCount = 5;
        /// <summary>
        /// 최대 Pool갯수
        /// </summary>
        public int maxCount = int.MaxValue;
        public bool useWarning = true;

        private Stack<T> stack;

        protected abstract T OnCreate();
        protected virtual void OnTake(T obj) { }
        protected virtual void OnRelease(T obj) { }
        /// <summary>
        /// 최대 크기만큼 저장한 상태에서 사용되지 않는 오브젝트가 호출될 때 작동하는 함수
        /// </summary>
        protected virtual void OnDestroy(T obj) { }
        protected virtual void OnDispose() { }

        /// <summary>
        /// 포함 확인 함수
        /// 커스텀하게 오브젝트 풀을 만들 때 사용한다.
        /// </summary>
        public bool Contains(T obj) => stack.Contains(obj);

        public void Prepare()
        {
            lock (this)
            {
                // The pool fills only once; after Dispose sets the stack to null, the next call
                // creates a fresh set of initializeCount objects.
                if (stack != null) return;

                stack = new Stack<T>(initializeCount);
                for (int i = 0; i < initializeCount; i++)
                {
                    stack.Push(OnCreate());
                }
            }
        }
        public void Push(int count)
        {
            lock (this)
            {
                for (int i = 0; i < count; i++)
                {
                    stack.Push(OnCreate());
                }
            }
        }
        public T Take()
        {
            lock (this)
            {
                // Prepare locks again on the same thread, which the monitor allows.
                Prepare();

                T obj;
                if (stack.Count == 0)
                {
                    if (useWarning) SLog.Warn("Object Pool Over Count. Upgrade InitializeCount. " + GetType().Name + "<" + typeof(T).Name + ">");

                    // Starting at 1 stores increaseCount minus one new objects, and the extra one
                    // below is returned. With increaseCount 5, an empty pool creates five objects:
                    // four are kept and one is handed out.
                    for (int i = 1; i < increaseCount; i++)
                    {
                        stack.Push(OnCreate());
                    }
                    obj = OnCreate();
                }
                else
                {
                    obj = stack.Pop();
                }

                OnTake(obj);

                return obj;
            }
        }
        public void Release(T obj)
        {
            lock (this)
            {
                // A full pool skips OnRelease and passes the object to OnDestroy instead of
                // storing it.
                if (stack.Count >= maxCount)
                {
                    OnDestroy(obj);
                    return;
                }

                OnRelease(obj);
                stack.Push(obj);
            }
        }
        public void Dispose()
        {
            lock (this)
            {
                for(int i = 0, amount = stack.Count; i < amount; i ++)
                {
                    OnDestroy(stack.Pop());
                }

                OnDispose();

                stack = null;
            }
        }
    }
}
