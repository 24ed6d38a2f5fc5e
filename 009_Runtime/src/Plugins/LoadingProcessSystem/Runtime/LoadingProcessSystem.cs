/*
 * Keeps one tracker per LoadingType and routes each static call to it by type index. The static
 * constructor builds every tracker before first use, so list[(byte)type] is filled for each value
 * below Max. Take stamps the handle with its type index after the tracker has reset it. The GetAll
 * methods combine every per-type tracker and, when asked, the trackers of the components in
 * LoadingProcessBehaviour.list.
 */
using System;
using System.Collections.Generic;
using AlvoVel;

namespace LoadingProcess
{
    // 加载处理系统
    public class LoadingProcessSystem
    {
        internal static List<LoadingProcessSystemImpl> list;

        static LoadingProcessSystem()
        {
            list = new List<LoadingProcessSystemImpl>();
            // One entry per enum value from System up to Max, exclusive; Html and HasSceneInstance
            // have the same value, so they share one tracker.
            for (var a = 0; a < (int)LoadingType.Max; ++a)
            {
                list.Add(new LoadingProcessSystemImpl());
            }
        }

        /// <summary>
        /// 取得一个加载, named after its type
        /// </summary>
        public static LoadingHandle Take(LoadingType type, object order) => Take(type, order, type.ToString());

        /// <summary>
        /// 取得一个加载
        /// </summary>
        /// <param name="type">加载类型</param>
        /// <param name="order">排序用数据</param>
        /// <param name="name">加载名称</param>
        /// <param name="description">加载过程说明</param>
        /// <param name="total">加载总数</param>
        /// <returns></returns>
        public static LoadingHandle Take(LoadingType type, object order, string name, string description = null, int total = 100)
        {
            if (type < 0 || type >= LoadingType.Max) throw new ArgumentOutOfRangeException("LoadingType is must less than LoadingType.Max.");
            var handle = list[(byte)type].Take(order, name, description, total);
            // Overwrites the 0 set by the tracker's Take, so the handle records which tracker it
            // belongs to; a later value of -1 marks it as released.
            handle.Type = (byte)type;
            return handle;
        }

        /// <summary>
        /// 指定类型的|系统正在加载中
        /// </summary>
        public static bool IsLoading(LoadingType type)
        {
            return list[(byte)type].IsLoading();
        }

        /// <summary>
        /// 指定类型的|加载进度
        /// </summary>
        public static float GetProgress(LoadingType type)
        {
            return list[(byte)type].GetProgress();
        }

        /// <summary>
        /// 指定类型的|所有的加载句柄
        /// </summary>
        public static PList<LoadingHandle> GetHandles(LoadingType type)
        {
            return list[(byte)type].GetHandles();
        }
        
        /// <summary>
        /// 所有的|所有加载句柄
        /// </summary>
        public static PList<LoadingHandle> GetAllHandles(bool includeBehaviours)
        {
            var ret = PList.Take<LoadingHandle>();
            for (int i = 0, imax = list.Count; i < imax; ++i)
            {
                ret.AddRange(list[i].GetHandles());
            }

            // When behaviour trackers are excluded, only the per-type handles are returned.
            if (!includeBehaviours) return ret;
            var bs = LoadingProcessBehaviour.list;
            for (int i = 0, imax = bs.Count; i < imax; ++i)
            {
                if(bs[i].instance != null) ret.AddRange(bs[i].instance.GetHandles());
            }

            return ret;
        }

        /// <summary>
        /// 所有的|所有加载句柄的|取得加载进度
        /// </summary>
        public static float GetAllProgress(bool includeBehaviours)
        {
            // Sums Current and Total over every handle rather than averaging per tracker, so
            // larger totals weigh more: handles at 50/100 and 0/10 give 50/110, about 0.45, not
            // 0.25.
            long total = 0;
            long current = 0;
            
            for (int i = 0, imax = list.Count; i < imax; ++i)
            {
                var impl = list[i];
                for (int j = 0, jmax = impl.loadings.Count; j < jmax; ++j)
                {
                    var x = list[i].loadings[j];
                    current += x.Current;
                    total += x.Total;
                }
            }

            if (includeBehaviours)
            {
                var bs = LoadingProcessBehaviour.list;
                for (int i = 0, imax = bs.Count; i < imax; ++i)
                {
                    // Components enter this list in EnsureImpl, right after their tracker is
                    // created.
                    var impl = bs[i].instance;
                    for (int j = 0, jmax = impl.loadings.Count; j < jmax; ++j)
                    {
                        var x = bs[i].instance.loadings[j];
                        current += x.Current;
                        total += x.Total;
                    }
                }   
            }
            
            
            // With no handles anywhere, progress reads as complete instead of dividing by zero.
            if (total == 0) return 1;
            return (float)current / total;
        }
    }

    /// <summary>
    /// Short alias that exposes the same static members.
    /// </summary>
    public class LPS : LoadingProcessSystem
    {
    }
}
