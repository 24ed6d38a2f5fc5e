/*
 * Supplies the handle pool with freshly constructed, empty LoadingHandle instances whenever it has
 * none left to reuse.
 */
using AlvoVel;

namespace LoadingProcess
{
    internal class LoadingHandlePool : AbsObjectPool<LoadingHandle>
    {
        protected override LoadingHandle OnCreate()
        {
            return new LoadingHandle();
        }
    }
}
