/*
 * Pools arrays of length arraySize, where T must be an array type such as int[].
 */
using System;

namespace AlvoVel
{
    public class ArrayPool<T> : AbsObjectPool<T>
    {
        public int arraySize;
        private Type type;

        public ArrayPool()
        {
            type = typeof(T);
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            else
            {
                throw new Exception("Array Type을 입력해야합니다.");
            }
        }

        /// <summary>
        /// arraySize is read at each creation, so set it before the first Take fills the pool.
        /// </summary>
        protected override T OnCreate() => (T)(object)Array.CreateInstance(type, arraySize);
    }
}
