/*
 * Base class for UI components that show localized content. Every enabled instance sits in the
 * static localizes list, which Localize walks to push a forced refresh after a language change. A
 * subclass supplies OnRefresh, which applies the current value and reports whether it could.
 * Initialization counts only once OnRefresh succeeds, after which OnInit runs. OnEnable and Start
 * both try to initialize, so a failed first attempt is tried again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltevel
{
    public abstract class BaseLocalizeComponent : SMonoBehaviour
    {
        private const string TAG = "BaseLocalizeComponent";

        /// <summary>
        /// Filled by OnEnable and emptied by OnDisable, so it holds the enabled components;
        /// Localize.SetLanguage refreshes each entry.
        /// </summary>
        public static readonly List<BaseLocalizeComponent> localizes = new List<BaseLocalizeComponent>();

        [SerializeField]
        private LString m_key;

        [SerializeField]
        private bool m_bold = false;

        /// <summary>
        /// Runtime 에서 언어가 변경되면 자동 리프레쉬 할 것인지.
        /// 변경 횟수가 잦다면, 쿼리를 돌리는 횟수가 증가되므로 false 로 둡니다.
        /// UI List 등에서는 변경이 잦을 확율이 높기 때문에 false로 둡니다.
        /// </summary>
        [SerializeField]
        private bool m_refreshRuntime = true;

        /// <summary>
        /// Returns false when nothing could be applied, which stops Initialize from marking the
        /// component initialized. Callers that omit the argument through this base type pass false.
        /// </summary>
        public abstract bool OnRefresh(bool forceUpdate = false);

        public abstract void OnInit();

        public abstract void OnDeinit();

        public LString Key
        {
            get { return this.m_key; }
            // Each assignment re-applies at once through OnRefresh, with forceUpdate false.
            set
            {
                this.m_key = value;
                this.OnRefresh();
            }
        }

        public bool IsBold
        {
            get { return this.m_bold; }
            set
            {
                this.m_bold = value;
                this.OnRefresh();
            }
        }

        public bool IsRefreshRuntime
        {
            get { return this.m_refreshRuntime; }
            set { this.m_refreshRuntime = value; }
        }

        public bool Initialized { get; private set; }
        /// <summary>
        /// Only readable outside this class, and it keeps its default 0 here. Because Localize
        /// skips 0 for its own version, the comparisons below force a refresh whenever
        /// IsRefreshRuntime is true.
        /// </summary>
        public int EditVersion { get; private set; }

        protected virtual void Reset() { }

        protected virtual void OnEnable()
        {
            BaseLocalizeComponent.localizes.Add(this);
            // A component re-enabled after a successful initialization refreshes again and reruns
            // OnInit, since OnDisable already ran OnDeinit.
            if (!this.Initialized)
            {
                this.Initialize();
            }
            else
            {
                var useForce = this.IsRefreshRuntime && this.EditVersion != Localize.EditVersion;
                if (!this.OnRefresh(useForce))
                    return;

                this.OnInit();
            }
        }

        protected virtual void Start()
        {
            this.Initialize();
        }

        protected virtual void OnDisable()
        {
            // Leaving the list first means a language change no longer refreshes a disabled
            // component.
            BaseLocalizeComponent.localizes.Remove(this);
            this.OnDeinit();
        }

        public void Initialize()
        {
            // An already-initialized component returns at once, so the call from Start after a
            // successful OnEnable does nothing.
            if (this.Initialized)
                return;

            var useForce = this.IsRefreshRuntime && this.EditVersion != Localize.EditVersion;
            // On failure Initialized stays false and OnInit is skipped, so the next OnEnable or an
            // explicit call tries again.
            if (!this.OnRefresh(useForce))
                return;

            this.OnInit();

            this.Initialized = true;
        }
    }
}
