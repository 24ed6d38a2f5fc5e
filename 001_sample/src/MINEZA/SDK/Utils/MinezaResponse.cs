/*
 * Recycles response objects through lock-guarded stacks instead of allocating a new one per call.
 * Take pops a stored object and clears it, or creates one when the stack is empty. Release pushes
 * an object back, unless it is already in the stack. MinezaResponse<T>.Dispose hands itself to the
 * pool for its own T.
 */
using System.Collections.Generic;
using System.Diagnostics;
using LitJson;

namespace MINEZA.Utils
{
    public static class MinezaResponsePool
    {
        private static Stack<MinezaResponse> pool = new Stack<MinezaResponse>();

        /// <summary>
        /// Each read takes a separate object from the pool, not a shared instance.
        /// </summary>
        public static MinezaResponse Ok => Take(ResultStatus.Ok);

        [DebuggerHidden]
        public static MinezaResponse Take(ResultStatus def = ResultStatus.Ok, string message = null,
            JsonData raw = null, JsonData rawResult = null)
        {
            // Every field is assigned from the arguments, so a null default still overwrites what
            // a recycled object held.
            var op = Take();
            op.Status    = def;
            op.Message   = message;
            op.RawData   = raw;
            op.RawResult = rawResult;
            return op;
        }

        [DebuggerHidden]
        public static MinezaResponse Take()
        {
            // Locking the stack itself serializes Take and Release across threads.
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    var op = pool.Pop();
                    // Objects are cleared when taken, not when released, so a released object
                    // keeps its data until it is reused.
                    op.Clear();
                    return op;
                }

                return new MinezaResponse();
            }
        }

        [DebuggerHidden]
        public static void Release(MinezaResponse op)
        {
            lock (pool)
            {
                // Contains scans the whole stack. A second release of the same object is logged
                // and dropped, so it is not handed out twice later.
                if (pool.Contains(op))
                {
                    Logger.Error($"MinezaResponse release duplicate operation.\r\n{System.Environment.StackTrace}");
                    return;
                }
                pool.Push(op);
            }
        }
    }

    /// <summary>
    /// Static fields of a generic class exist once per closed type. MinezaResponse&lt;int&gt; and
    /// MinezaResponse&lt;string&gt; therefore each get their own stack, separate from the
    /// non-generic pool.
    /// </summary>
    public static class MinezaResponsePool<T>
    {
        private static Stack<MinezaResponse<T>> pool = new Stack<MinezaResponse<T>>();

        [DebuggerHidden]
        public static MinezaResponse<T> Take(ResultStatus def = ResultStatus.Ok, string message = null,
                                        JsonData raw = null, JsonData rawResult = null, T value = default)
        {
            var op = Take();
            op.Status    = def;
            op.Message   = message;
            op.RawData   = raw;
            op.RawResult = rawResult;
            op.Result    = value;
            return op;
        }

        [DebuggerHidden]
        public static MinezaResponse<T> Take()
        {
            lock (pool)
            {
                if (pool.Count > 0)
                {
                    var op = pool.Pop();
                    op.Clear();
                    return op;
                }

                return new MinezaResponse<T>();
            }
        }

        [DebuggerHidden]
        public static void Release(MinezaResponse<T> op)
        {
            lock (pool)
            {
                if (pool.Contains(op))
                {
                    Logger.Error($"MinezaResponse<{typeof(T).Name}> release duplicate operation.\r\n{System.Environment.StackTrace}");
                    return;
                }
                pool.Push(op);
            }
        }
    }

    public class MinezaResponse<T> : MinezaResponse
    {
        public T Result { get; internal set; }

        public override void Clear()
        {
            base.Clear();
            // Resets Result to default(T), such as null for reference types or 0 for int.
            Result = default;
        }

        [DebuggerHidden]
        public override void Dispose()
        {
            MinezaResponsePool<T>.Release(this);
        }
    }

}
