using UnityEngine;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 길찾기 도중 장애물 개체.
    /// </summary>
    [Preserve]
    public interface IAstarObstacleLink : IAstarObstacle
    {
        /// <summary>
        /// Next node in the chain; null at the tail.
        /// </summary>
        IAstarObstacleLink Link { get; }
    }
}
