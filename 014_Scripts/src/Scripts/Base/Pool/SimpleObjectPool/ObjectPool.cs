/*
 * A pool for types with a parameterless constructor, making each new item with new T().
 */
namespace AlvoVel
{
    public class ObjectPool<T> : AbsObjectPool<T> where T : new()
    {
        protected override T OnCreate()
        {
            return new T();
        }
    }
}
