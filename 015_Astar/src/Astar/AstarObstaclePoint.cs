/*
 * A single-cell obstacle: the first GetObstacle call creates it through the base class, and later
 * calls and each allowed Update refresh it with ApplyObstacle.
 */
using UnityEngine;

namespace AlvoVel.Astar
{
    public class AstarObstaclePoint : AstarObstacle
    {
        /// <summary>
        /// 지정된 한 칸을 갱신합니다.
        /// </summary>
        void Update()
        {
            if (UseUpdate == false) return;
            if (isDynamicStatic) return;
            ApplyObstacle(obstacle);
        }


        public override IAstarObstacle GetObstacle()
        {
            if (obstacle == null) obstacle = base.GetObstacle();
            else ApplyObstacle(obstacle);
            return obstacle;
        }
    }

}
