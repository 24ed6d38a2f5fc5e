using System.Threading;

namespace AlvoVel
{
    /// <summary>
    /// Counts the requests in flight: Start when one begins, Success or Failed when it ends; complete when none is left.
    /// Safe to call from any thread.
    /// </summary>
    public class RequestCompletion
    {
        int m_Pending;

        public bool IsComplete => Volatile.Read(ref m_Pending) <= 0;

        public void Start() => Interlocked.Increment(ref m_Pending);

        public void Success() => Interlocked.Decrement(ref m_Pending);

        public void Failed() => Interlocked.Decrement(ref m_Pending);
    }
}
