/*
 * Builds a linked pathfinding grid from a list of AstarLinkedMapPoint objects and converts
 * positions between world, map-local and grid space. Enabling the map registers it in the static
 * maps list and regenerates the grid. Generate reuses StaticGrid, and OnResize fills one cell per
 * point, then resolves each point's links by looking up the cell at the linked point's grid
 * coordinate. TakeMap lets other components find a map: the one they hold, one in their parents,
 * the first registered map, or any found in the scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 길찾기 연동 맵
    /// </summary>
    public class AstarLinkedMap : SMonoBehaviour
    {
        public float HalfUnitFactor { get => UnitFactor * 0.5f; }

        /// <summary>
        /// position 등의 unity의 unit과 치환되는 유닛 factor.
        /// </summary>
        [Tooltip("position 등의 unity의 unit과 치환되는 유닛 factor.")]
        [DelayedAttribute]
        public float unitFactor = 0.1f;

        /// <summary>
        /// Only a changed value triggers Generate; writing the unitFactor field directly, as the
        /// inspector does, leaves the grid unrebuilt.
        /// </summary>
        public float UnitFactor { get => unitFactor; set { if (unitFactor != value) { unitFactor = value; Generate(); } } }

        [SerializeField]
        List<AstarLinkedMapPoint> points;

        /// <summary>
        /// 가지고있는 포인트 목록.
        /// </summary>
        public List<AstarLinkedMapPoint> Points { get => points; set { points = value; Generate(); } }

        /// <summary>
        /// unitFactor must be nonzero; with 0.1, every local unit becomes 10 grid units.
        /// </summary>
        public float InverseUnitFactor { get { return 1f / unitFactor; } }

        [Serializable]
        public class AstarManagerEvent : UnityEvent<AstarLinkedMap> { }

        /// <summary>
        /// OnEnable adds each map and OnDisable removes it, so this holds only enabled maps;
        /// TakeMap uses its first entry as a fallback.
        /// </summary>
        public static readonly List<AstarLinkedMap> maps = new List<AstarLinkedMap>();

        public AstarManagerEvent onResize;

        static public bool TakeMap(GameObject go, ref AstarLinkedMap map)
        {
            if (map && map.isActiveAndEnabled) return true;

            var nmap = go.GetComponentInParent<AstarLinkedMap>();

            if (nmap)
            {
                map = nmap;
                return true;
            }

            if (map == null)
            {
                if (maps.Count > 0)
                {
                    map = maps[0];
                    return true;
                }

                // This is logged before the FindObjectOfType attempt below, so the error appears
                // even when that search then finds a map.
                Debug.LogError("Not found AstarManager", go);
            }

            if (map == null)
            {
                map = FindObjectOfType<AstarLinkedMap>();
            }

            return map != null;
        }

        public static long WORK_TIME_TICKS = 0;

        /// <summary>
        /// 최신 길찾기 맵.
        /// </summary>
        public AstarLinkedGrid StaticGrid { get; set; }

        void OnEnable()
        {
            maps.Add(this);
            // Clearing the grid here makes Generate create a fresh AstarLinkedGrid every time the
            // map is enabled.
            StaticGrid = null;
            Generate();
        }

        private void OnDisable()
        {
            maps.Remove(this);
        }

        /// <summary>
        /// 포인트 목록을 캐싱합니다.
        /// </summary>
        public void Generate()
        {
            if (StaticGrid == null)
            {
                StaticGrid = new AstarLinkedGrid();
            }
            OnResize();
        }

        /// <summary>
        /// 크기가 변경되었을때, 동작합니다.
        /// </summary>
        void OnResize()
        {
            // points must not be null; both loops index points[i] up to StaticGrid.Length, so the
            // grid length must not exceed the point count.
            StaticGrid.Generate(points.Count);
            for (int i = 0; i < StaticGrid.Length; i++)
            {
                var nowCell = StaticGrid.cells[i];
                var point = points[i];
                nowCell.Position = WorldToGridPosition(point.position);
                nowCell.Price = point.price;
                nowCell.Block = point.block;
            }

            // Links are filled in a second pass so that every cell already has its position, price
            // and block before any links are added and CalcPrices runs.
            for (int i = 0; i < StaticGrid.Length; i++)
            {
                var nowCell = (AstarLinkedCell)StaticGrid.cells[i];
                var point = points[i];

                nowCell.link.Clear();
                for (int j = 0; j < point.link.Count; j++)
                {
                    var linkPoint = point.link[j];

                    Vector2Int grid = WorldToGridPosition(linkPoint.position);

                    // A link is looked up by the grid coordinate of the linked point's position,
                    // not by that point's index in points.
                    nowCell.link.Add((AstarLinkedCell)StaticGrid.Get(grid));
                }

                nowCell.CalcPrices();
            }


            onResize?.Invoke(this);
        }

        public Vector3 LocalToWorldPosition(Vector3 position)
        {
            return transform.localToWorldMatrix.MultiplyPoint(position);
        }

        public Vector3 WorldToLocalPosition(Vector3 position)
        {
            return transform.worldToLocalMatrix.MultiplyPoint(position);
        }


        public Vector2Int LocalToGridPosition(Vector3 position)
        {
            // Takes a position already in map-local space; for example, local x 0.34 with
            // unitFactor 0.1 scales to 3.4 before the XZ conversion.
            return (position * InverseUnitFactor).ToV2RoundIntXZ();
        }


        /// <summary>
        /// 월드 좌표에서 그리드 좌표로 치환합니다.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector2Int WorldToGridPosition(Vector3 position)
        {
            return (WorldToLocalPosition(position) * InverseUnitFactor).ToV2RoundIntXZ();
        }

        /// <summary>
        /// 그리드에서 로컬 포지션으로 반환합니다.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector3 GridToLocalPosition(Vector2Int position)
        {
            return position.ToV3XZ() * UnitFactor;
        }

        /// <summary>
        /// 그리드에서 월드 포지션으로 반환합니다.
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public Vector3 GridToWorldPosition(Vector2Int position)
        {
            return LocalToWorldPosition(GridToLocalPosition(position));
        }

        public void TakeChildrenPoints()
        {
            // Replaces the list without calling Generate, so the grid reflects the new points only
            // after Generate or the Points setter runs.
            points = new List<AstarLinkedMapPoint>(GetComponentsInChildren<AstarLinkedMapPoint>());
        }
    }

}
