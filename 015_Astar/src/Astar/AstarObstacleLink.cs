/*
 * Builds a chain of DefaultObstacleLink nodes, one per GameObject in points, each filled by
 * ApplyObstacle from that object; GetPath returns just the points' positions.
 */
using System.Linq;
using UnityEngine;

namespace AlvoVel.Astar
{
    public class AstarObstacleLink : AstarObstacle
    {
        public GameObject[] points;
        DefaultObstacleLink link;


        private void Update()
        {
            if (UseUpdate == false) return;
            GetObstacle();
        }

        public override IAstarObstacle GetObstacle()
        {
            // The head and later nodes are kept between calls, and a node is created only where
            // the chain has none yet.
            if (link == null) link = new DefaultObstacleLink();

            if (points.IsExists())
            {
                var nextLink = link;
                ApplyObstacle(link, points[0]);
                for (int i = 1; i < points.Length; i++)
                {
                    if (nextLink.Link == null)
                        nextLink.Link = new DefaultObstacleLink();
                    ApplyObstacle(nextLink.Link, points[i]);
                    nextLink = (DefaultObstacleLink)nextLink.Link;
                }
            }
            return link;
        }

        /// <summary>
        /// 경로만 반환합니다.
        /// </summary>
        /// <returns></returns>
        public PList<Vector3> GetPath()
        {
            // Reads the transforms directly, so it does not depend on GetObstacle having run.
            var path = PList.Take<Vector3>();
            for (int i = 0; i < points.Length; i++)
            {
                path.Add(points[i].transform.position);
            }
            return path;
        }
    }

}
