using UnityEngine;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 정렬, 필요 정보인 정렬된 항목입니다.
    /// </summary>
    public interface SortedItem
    {
        /// <summary>
        /// The value items are expected to be ordered by when added to SortedArray.
        /// </summary>
        int Priority { get; }
    }
}
