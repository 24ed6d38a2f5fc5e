// Stand-in for Unity's ResourceManagement: operation handles that complete on a later frame, and resource locations.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    internal sealed class Operation<T>
    {
        public AsyncOperationStatus status;
        public T result;
        public Exception exception;
        public DownloadStatus download;
        public readonly TaskCompletionSource<T> source = new TaskCompletionSource<T>();
        public event Action<AsyncOperationHandle<T>> completed;

        /// <summary>Runs the work at the start of the next frame and completes with its result, or fails with its exception.</summary>
        public static AsyncOperationHandle<T> Start(Func<T> work, long bytes = 0)
        {
            var op = new Operation<T>();
            EngineHost.Later(() =>
            {
                try { op.result = work(); op.status = AsyncOperationStatus.Succeeded; }
                catch (Exception e) { op.exception = e; op.status = AsyncOperationStatus.Failed; }
                // The status always reads complete with the byte count given to Start, even when
                // the work failed; Unity counts bytes as they arrive.
                op.download = new DownloadStatus { TotalBytes = bytes, DownloadedBytes = bytes, IsDone = true };
                op.completed?.Invoke(new AsyncOperationHandle<T>(op));
                op.source.SetResult(op.result);
            });
            return new AsyncOperationHandle<T>(op);
        }
    }

    public struct AsyncOperationHandle<TObject>
    {
        readonly Operation<TObject> m_Op;
        internal AsyncOperationHandle(Operation<TObject> op) { m_Op = op; }

        public bool IsValid() => m_Op != null;
        public bool IsDone => m_Op.status != AsyncOperationStatus.None;
        public AsyncOperationStatus Status => m_Op.status;
        public TObject Result => m_Op.result;
        public Exception OperationException => m_Op.exception;
        /// <summary>
        /// Only 0 before completion and 1 after it, unlike Unity, which reports the operation's
        /// progress in between.
        /// </summary>
        public float PercentComplete => IsDone ? 1f : 0f;
        public Task<TObject> Task => m_Op.source.Task;
        public DownloadStatus GetDownloadStatus() => m_Op.download;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (IsDone) value(this); else m_Op.completed += value; }
            remove => m_Op.completed -= value;
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
    }
}
