using System;
using System.Diagnostics;
using LitJson;

namespace MINEZA.Utils
{
    /// <summary>
    /// 서버 호출 결과 / A server call's outcome: status and message, the whole reply and its "result" part.
    /// Converts to true when the call succeeded. Pooled: Dispose hands it back to MinezaResponsePool.
    /// </summary>
    public class MinezaResponse : IDisposable
    {
        public ResultStatus Status { get; internal set; }
        public string Message { get; internal set; }
        public JsonData RawData { get; internal set; }
        public JsonData RawResult { get; internal set; }

        public virtual void Clear()
        {
            Status = ResultStatus.Success;
            Message = null;
            RawData = null;
            RawResult = null;
        }

        [DebuggerHidden]
        public virtual void Dispose()
        {
            MinezaResponsePool.Release(this);
        }

        /// <summary>
        /// 다른 응답의 상태를 복사합니다 / Takes another response's status and message.
        /// </summary>
        public void SetStatus(MinezaResponse other)
        {
            Status = other.Status;
            Message = other.Message;
        }

        public static implicit operator bool(MinezaResponse response) => response is object && response.Status == ResultStatus.Success;

        public override string ToString() => Message == null ? Status.ToString() : $"{Status}: {Message}";
    }
}
