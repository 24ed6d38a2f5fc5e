using System;

namespace LoadingProcess
{
    /// <summary>
    /// A pooled progress entry. Dispose hands it back to its owning impl, which recycles it into
    /// the shared pool.
    /// </summary>
    public class LoadingHandle : IDisposable
    {
        /// <summary>
        /// 附着的实现者
        /// </summary>
        internal LoadingProcessSystemImpl impl;

        /// <summary>
        /// 排序用的数据
        /// </summary>
        public object Order { get; internal set; }

        /// <summary>
        /// 种类
        /// </summary>
        public int Type { get; internal set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// 加载相关说明
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// 当前进行百分比
        /// </summary>
        public int Current { get; set; }

        /// <summary>
        /// 加载总数百分比
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// 创建加载句柄的Time值
        /// </summary>
        public float Time { get; internal set; }

        /// <summary>
        /// 创建加载句柄的Frame值
        /// </summary>
        public int Frame { get; internal set; }

        public void Dispose()
        {
            // impl is cleared on detach, so a second Dispose does nothing.
            impl?.Detach(this);
        }

        public void Process(float v)
        {
            // v is a fraction of Total: Total 100 and v 0.35 give Current 35. The cast truncates
            // toward zero.
            this.Current = (int)(Total * v);
        }
    }
}
