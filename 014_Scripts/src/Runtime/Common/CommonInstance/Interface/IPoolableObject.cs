/*
 * Hooks the pool calls when an object is handed out or returned.
 */
namespace AlvoVel
{
    public interface IPoolableObject
    {
        void OnTake();

        void OnRelease();
    }
}
