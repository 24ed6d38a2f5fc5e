/*
 * Lets async callers take turns through a one-slot semaphore that LockAsync awaits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlvoVel
{
    public class AsyncLock : IDisposable
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync()
        {
            await _semaphore.WaitAsync();
            // The returned handle is this lock itself, so disposing it frees the slot.
            return this;
        }

        public void Dispose()
        {
           _semaphore.Release();
        }
    }
}
