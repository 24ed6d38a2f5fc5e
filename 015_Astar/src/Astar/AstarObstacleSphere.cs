/*
 * Turns a circle around the object's position into single-cell obstacles on the map. Cells within
 * the scaled radius plus extPush block normally, and a ring up to warnPush further out becomes
 * warning cells. It scans the grid rectangle around the circle, keeps cells by squared distance in
 * map-local space, and reuses, takes and releases pooled DefaultObstacle entries. Rebuilding is
 * skipped while the transform and settings match the cached values.
 */
using UnityEngine;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 원형 장애물입니다.
    /// </summary>
    public class AstarObstacleSphere : AstarObstacle
    {
        public float radius;
        public float extPush = 0.3f;
        public float warnPush = 0.3f;
        protected DefaultObstacleList obstacleList;

        #region 프로세싱을 통한 중복설정 검출용
        /// <summary>
        /// -1 fails the cache check for any Price other than -1, so Init and Dispose force a
        /// rebuild on the next call.
        /// </summary>
        int processPrice = -1;
        float processRadius;
        Vector2 processCenter;
        Vector3 processPosition;
        Quaternion processRotation;
        Vector3 processLossyScale;
        float processExtPush;
        float processWarnPush;
        #endregion

        /// <summary>
        /// 초기화
        /// </summary>
        protected override void Init()
        {
            processPrice = -1;
            base.Init();
        }

        /// <summary>
        /// 제거후 초기화
        /// </summary>
        public override void Dispose(ref IAstarObstacle obstacle)
        {
            base.Dispose(ref obstacle);
            processPrice = -1;
        }

        /// <summary>
        /// 정사각 바운드 형태인 맵 범위에서, 반경에 벗어나는 범위를 잘라냄으로써 원형 범위를 만든 후,
        /// 맵에 obstacle 을 설정해줍니다.
        /// </summary>
        void Update()
        {
            if (UseUpdate == false) return;
            if (isDynamicStatic) return;
            if (obstacle == null) Debug.LogError("Not Apply map");
            else GetObstacle();
        }


        public override IAstarObstacle GetObstacle()
        {
            if (obstacleList != null &&
                processPosition == transform.position &&
                processRotation == transform.rotation &&
                processLossyScale == transform.lossyScale &&
                processPrice == Price &&
                processRadius == this.radius &&
                processExtPush == extPush &&
                processWarnPush == warnPush)
                return obstacleList;

            processPrice = Price;
            processRadius = this.radius;

            processCenter = Center;
            processPosition = transform.position;
            processRotation = transform.rotation;
            processLossyScale = transform.lossyScale;
            processExtPush = extPush;
            processWarnPush = warnPush;

            if (obstacleList == null) obstacleList = new DefaultObstacleList();

            var map = Map;

            // The radius grows with the largest lossy scale axis; for example, radius 1, scale (2,
            // 1, 1) and extPush 0.3 give 2.3, and warnPush 0.3 then gives 2.6.
            float radius = this.radius * transform.lossyScale.MaxValue() + extPush;
            float warnRadius = radius + warnPush;

            Quaternion rot = map.transform.rotation;
            Vector3 pos = transform.position;
            var cpos = map.WorldToLocalPosition(pos);
            // The grid coordinates of the warning circle's four extremes along the map's axes
            // bound the scan; the y loop runs from the back point's row to the forward point's
            // row.
            var remin = map.WorldToGridPosition(pos + rot * (Vector3.left * warnRadius));
            var remax = map.WorldToGridPosition(pos + rot * (Vector3.right * warnRadius));
            var recmin = map.WorldToGridPosition(pos + rot * (Vector3.forward * warnRadius));
            var recmax = map.WorldToGridPosition(pos + rot * (Vector3.back * warnRadius));


            ApplyObstacle(obstacleList);

            int count = 0;
            float warnSqr = warnRadius * warnRadius;
            float sqr = radius * radius;
            // 원형 obstacle 을 계산. (정사각형 obstacle 에 clip 계산을 해주는 것)
            for (var x = remin.x; x <= remax.x; x++)
            {
                for (var y = recmax.y; y <= recmin.y; y++)
                {
                    var grid = new Vector2Int(x, y);
                    Vector3 gridPos = map.GridToLocalPosition(grid);
                    // Distances are compared squared, so no square root is taken; with radii 2.3
                    // and 2.6, the limits are 5.29 and 6.76.
                    var sqrdist = (gridPos - cpos).sqrMagnitude;
                    if (sqrdist < warnSqr)
                    {
                        DefaultObstacle obstacle = null;
                        if (count < obstacleList.Count)
                        {
                            obstacle = (DefaultObstacle)obstacleList[count++];
                        }
                        else
                        {
                            obstacle = DefaultObstacle.Take();
                            obstacleList.Add(obstacle);
                            count++;
                        }

                        ApplyObstacle(obstacle);
                        obstacle.Position = new Vector2Int(x, y);
                        // A cell exactly on the inner radius stays a full obstacle; only cells
                        // farther out become warnings, never blocking or blind and at half price
                        // by integer division.
                        obstacle.IsWarning = sqrdist > sqr;
                        if (obstacle.IsWarning)
                        {
                            obstacle.Block = false;
                            obstacle.Blind = false;
                            obstacle.Price /= 2;
                        }
                    }
                }
            }

            if (count < obstacleList.Count)
            {
                // Surplus entries beyond count are released and then removed, so the list holds
                // only cells of the current circle.
                for (int i = count; i < obstacleList.Count; i++)
                    DefaultObstacle.Release((DefaultObstacle)obstacleList[i]);
                obstacleList.RemoveRange(count, obstacleList.Count - count);
            }

            return obstacleList;
        }

    }

}
