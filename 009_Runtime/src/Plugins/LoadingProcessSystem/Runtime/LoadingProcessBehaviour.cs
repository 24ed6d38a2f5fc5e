/*
 * Gives a scene component its own loading tracker, separate from the per-type trackers in
 * LoadingProcessSystem. The tracker is created lazily on the first Take. At that point the
 * component hooks its overridable OnAttach and OnRelease methods to the tracker's events and
 * registers itself in the static list, so global queries can include it; OnDestroy removes it
 * again. Before any Take, IsLoading reports false and Progress reports 1.
 */
using System.Collections.Generic;
using AlvoVel;
using UnityEngine;

namespace LoadingProcess
{
    [DefaultExecutionOrder(-30000)]
    public class LoadingProcessBehaviour : SMonoBehaviour
    {
        /// <summary>
        /// Every component whose tracker has been created; LoadingProcessSystem reads it when
        /// includeBehaviours is true.
        /// </summary>
        public static List<LoadingProcessBehaviour> list = new List<LoadingProcessBehaviour>();
        internal LoadingProcessSystemImpl instance;
        
        private void OnDestroy()
        {
            // 加载系统
            if (instance != null)
            {
                lock (list)
                {
                    list.Remove(this);
                }
            }
        }

        /// <summary>
        /// 取得一个加载
        /// </summary>
        /// <param name="order">排序用数据</param>
        /// <param name="name">加载名称</param>
        /// <param name="description">加载过程说明</param>
        /// <param name="total">加载总数</param>
        /// <returns></returns>
        public LoadingHandle Take(object order, string name, string description = null, int total = 100)
        {
            this.EnsureImpl();
            return instance.Take(order, name, description, total);
        }

        /// <summary>
        /// 系统正在加载中
        /// </summary>
        public bool IsLoading => this.instance != null && this.instance.IsLoading();

        /// <summary>
        /// 加载模块的加载进度
        /// </summary>
        public float Progress
        {
            get
            {
                // With no tracker yet, nothing is loading, so progress reads as complete.
                if (instance == null) return 1;
                return instance.GetProgress();
            }
        }
        
        private void EnsureImpl()
        {
            if (instance == null)
            {
                instance = new LoadingProcessSystemImpl();
                instance.onAttach += OnAttach;
                instance.onRelease += OnRelease;
                list.Add(this);
            }
        }

        protected virtual void OnAttach(LoadingProcessSystemImpl sender)
        {
        }

        protected virtual void OnRelease(LoadingProcessSystemImpl sender)
        {
        }
    }
}
