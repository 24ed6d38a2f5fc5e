/*
 * Turns a box-shaped area into a list of single-cell obstacles on the map. The box is the object's
 * transform with Center and extents on the XZ plane. It is grown by extPush for the blocking
 * region and by a further warnPush for a surrounding warning band. GetObstacle scans every grid
 * cell under the outer box, reuses or takes pooled DefaultObstacle entries for cells inside it,
 * and releases the extras. It skips all of this while the transform and settings match the cached
 * process values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 박스형 장애물입니다.
    /// </summary>
    public class AstarObstacleBox : AstarObstacle
    {
        [FormerlySerializedAs("extends")]
        public Vector2 extents;

        public float extPush = 0.3f;
        public float warnPush = 0.7f;

        List<Vector2Int> appendPoint = new List<Vector2Int>();
        protected DefaultObstacleList obstacleList;

        #region 프로세싱을 통한 중복설정 검출용
        /// <summary>
        /// -1 fails the cache check in GetObstacle for any Price other than -1, so Init and Dispose
        /// force the next call to rebuild.
        /// </summary>
        int processPrice = -1;
        Vector2 processExtents;
        Vector2 processOffset;
        Vector3 processPosition;
        Quaternion processRotation;
        Vector3 processLossyScale;
        float processExtPush;
        #endregion

        /// <summary>
        /// Fits Center and extents to a BoxCollider on this object, or else to the union of child
        /// BoxColliders, each scaled only by its own localScale. The union starts from a zero-size
        /// box at the origin, so the origin is always inside it.
        /// </summary>
        void Reset()
        {
            var boxCollider = GetComponent<BoxCollider>();
            if (boxCollider)
            {
                Center = boxCollider.center.ToV2XZ();
                extents = boxCollider.size.ToV2XZ() * 0.5f;
            }
            else
            {
                Bounds bounds = new Bounds();
                foreach (var col in GetComponentsInChildren<BoxCollider>())
                {
                    var localScale = col.transform.localScale;
                    bounds.Encapsulate(new Bounds(localScale.Multiply(col.center), localScale.Multiply(col.size)));
                }
                extents = bounds.extents.ToV2XZ();
                Center = bounds.center.ToV2XZ();
            }
        }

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
        /// 바운드의 위치에서, 각 정사각 범위를 체크해서, obstacle 을 맵에 설정해줍니다.
        /// </summary>
        void Update()
        {
            if (UseUpdate == false) return;
            if (isDynamicStatic) return;
            // obstacle must be non-null; otherwise Update only logs and never builds the list.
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
                processExtents == extents &&
                processOffset == Center &&
                processExtPush == extPush)
                return obstacleList;

            // The new values are stored before rebuilding, so the next call with an unchanged
            // transform and settings returns the same list.
            processPrice = Price;
            processExtents = extents;
            processOffset = Center;

            processPosition = transform.position;
            processRotation = transform.rotation;
            processLossyScale = transform.lossyScale;
            processExtPush = extPush;
            var map = Map;
            if (obstacleList == null) obstacleList = new DefaultObstacleList();
            ApplyObstacle(obstacleList);

            Matrix4x4 center;
            Matrix4x4 bounds, pushBounds;
            GetMatrix(out center, out bounds, out pushBounds);

            var invPDir = pushBounds.inverse;
            var invDir = bounds.inverse;

            Bounds area = new Bounds();
            // The ±1 corners in pushBounds space are the outer box corners. The first sets the
            // zero-size start of area and the others are encapsulated with Y dropped, giving the
            // map-local rectangle that bounds the scan.
            area.center = map.WorldToLocalPosition(pushBounds.MultiplyPoint(new Vector3(-1, 0, -1))).ResetY();
            area.Encapsulate(map.WorldToLocalPosition(pushBounds.MultiplyPoint(new Vector3(-1, 0, 1))).ResetY());
            area.Encapsulate(map.WorldToLocalPosition(pushBounds.MultiplyPoint(new Vector3(1, 0, -1))).ResetY());
            area.Encapsulate(map.WorldToLocalPosition(pushBounds.MultiplyPoint(new Vector3(1, 0, 1))).ResetY());

            Vector2Int min = map.LocalToGridPosition(area.min);
            Vector2Int max = map.LocalToGridPosition(area.max);

            int index = 0;
            for (var y = min.y; y <= max.y; y++)
            {
                for (var x = min.x; x <= max.x; x++)
                {
                    var grid = new Vector2Int(x, y);
                    var point = map.GridToWorldPosition(grid);
                    // A cell is inside when every coordinate of its world position, taken into the
                    // outer box's unit space, has a size strictly below 1.
                    bool isInner = invPDir.MultiplyPoint(point).Abs().MaxValue() < 1;
                    if (isInner)
                    {
                        DefaultObstacle obstacle = null;
                        // Entries already in the list are overwritten in order and new ones come
                        // from DefaultObstacle.Take, so index ends as the count of cells in use.
                        if (index < obstacleList.Count)
                        {
                            obstacle = (DefaultObstacle)obstacleList[index++];
                        }
                        else
                        {
                            obstacle = DefaultObstacle.Take();
                            obstacleList.Add(obstacle);
                            index++;
                        }

                        ApplyObstacle(obstacle);
                        obstacle.Position = grid;
                        // Cells between the inner and outer box are warnings: never blocking or
                        // blind, at half the price with integer division, so 5 becomes 2.
                        obstacle.IsWarning = !(invDir.MultiplyPoint(point).Abs().MaxValue() < 1);
                        if (obstacle.IsWarning)
                        {
                            obstacle.Block = false;
                            obstacle.Blind = false;
                            obstacle.Price /= 2;
                        }
                    }
                }
            }

            // obstacle count가 더 많을 경우 갯수를 맟춰줌.
            if (index < obstacleList.Count)
            {
                for (int i = index; i < obstacleList.Count; i++)
                    DefaultObstacle.Release((DefaultObstacle)obstacleList[i]);
                obstacleList.RemoveRange(index, obstacleList.Count - index);
            }

            return obstacleList;

        }

        /// <summary>
        /// Each axis of bounds is lengthened by extPush in world units, then pushBounds adds
        /// warnPush. For example, extents (2, 1) at unit scale with 0.3 and 0.7 give half sizes of
        /// 2.3 by 1.3 for blocking and 3.0 by 2.0 for warning.
        /// </summary>
        private void GetMatrix(out Matrix4x4 center, out Matrix4x4 bounds, out Matrix4x4 pushBounds)
        {
            center = transform.localToWorldMatrix * Matrix4x4.Translate(Center.ToV3XZ());
            bounds = center * Matrix4x4.Scale(new Vector3(extents.x, 1f, extents.y));
            var temp = bounds.GetRightVector();
            bounds = bounds.SetRightVector(temp.normalized * (temp.magnitude + extPush));
            temp = bounds.GetForwardVector();
            bounds = bounds.SetForwardVector(temp.normalized * (temp.magnitude + extPush));
            temp = bounds.GetUpVector();
            bounds = bounds.SetUpVector(temp.normalized * (temp.magnitude + extPush));


            pushBounds = bounds;
            temp = pushBounds.GetRightVector();
            pushBounds = pushBounds.SetRightVector(temp.normalized * (temp.magnitude + warnPush));
            temp = pushBounds.GetForwardVector();
            pushBounds = pushBounds.SetForwardVector(temp.normalized * (temp.magnitude + warnPush));
            temp = pushBounds.GetUpVector();
            pushBounds = pushBounds.SetUpVector(temp.normalized * (temp.magnitude + warnPush));
        }
    }

}
