/*
 * Holds a rectangular navigation map: a static grid built by box-casting down through every cell
 * against the configured colliders, and a dynamic grid rebuilt by clearing it, merging the static
 * grid, and then applying the registered obstacles filtered by tag. While enabled, each map is
 * registered in the static maps list that TakeMap falls back to. OnEnable caches the transform
 * matrices and builds both grids. Update refreshes the matrices, rebuilds the static grid only
 * when AddDynamicStatic has marked it dirty, and rebuilds the dynamic grid every frame. The
 * remaining methods convert between world, map-local and grid coordinates using the cached
 * matrices and unitFactor.
 */
using SLib;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel.Astar
{
    public class AstarMap : SMonoBehaviour
    {
        [Serializable]
        public class AstarManagerEvent : UnityEvent<AstarMap> { }

        /// <summary>
        /// Global switch; false stops every map's Update from refreshing matrices and rebuilding
        /// grids.
        /// </summary>
        public static bool UseUpdate { get; set; } = true;
        /// <summary>
        /// Maps currently enabled, in the order they were enabled; TakeMap uses the first as a
        /// fallback.
        /// </summary>
        public static readonly List<AstarMap> maps = new List<AstarMap>();
        public static long WORK_TIME_TICKS = 0;

        [SerializeField] private float staticContactOffset = 0;
        [Tooltip("position 등의 unity의 unit과 치환되는 유닛 factor.")]
        [SerializeField] private float unitFactor = 0.1f; //기본값 0.1
        [SerializeField] private Vector2Int size;
        /// <summary>
        /// Price added per cell-height of a static hit; a hit at y 0.5 with unitFactor 0.1 is 5
        /// cells high, so 5 × 10 = 50.
        /// </summary>
        [SerializeField] private int staticPricePerHeight = 10;
        [Tooltip("true일 경우 4방향으로만 검사한다. 이것은 portal을 구성할때 사용된다.")]
        [SerializeField] private bool useDiagonalBlock = false;
        [SerializeField] private List<UnityEngine.Collider> staticColliders;
        [SerializeField] private List<GameObject> staticObjects;
        /// <summary>
        /// Passed to AddLink for each pair of consecutive cells in a chained link obstacle.
        /// </summary>
        [SerializeField] private float linkDistancePriceFactor = 1;

        private List<IAstarObstacle> obstacles = new List<IAstarObstacle>();
        private List<Collider> staticObstacleColliders = new List<Collider>();

        private AstarGrid staticGrid;
        private AstarGrid dynamicGrid;
        private AstarGrid tagGrid;

        private int dynamicGridMakeFrame = -1;
        private Matrix4x4 localToWorldMatrix;
        private Matrix4x4 worldToLocalMatrix;
        /// <summary>
        /// Set by AddDynamicStatic and consumed by the next Update, which rebuilds the static grid.
        /// </summary>
        private bool isDirtyStaticGrid = false;
        public AstarManagerEvent onResize;

        /// <summary>
        /// Min (x) and max (y) grid extents on each axis; BeforeStaticBuild derives Size and the
        /// origin shift from them.
        /// </summary>
        [SerializeField] private Vector2Int gizmoSizeX;
        [SerializeField] private Vector2Int gizmoSizeY;

        /// <summary>
        /// Lookup order: the given map if active, else the nearest parent map, else the first
        /// registered map, else any map in the scene; returns whether a map was found.
        /// </summary>
        public static bool TakeMap(GameObject go, ref AstarMap map)
        {
            if (map && map.isActiveAndEnabled) return true;

            var nearestMap = go.GetComponentInParent<AstarMap>();
            if (nearestMap) { map = nearestMap; return true; }

            if (map == null)
                if (AstarMap.maps.Count > 0)
                {
                    map = AstarMap.maps[0];
                    return true;
                }

            if (map == null) map = FindObjectOfType<AstarMap>();

            return map;
        }

        public float HalfUnitFactor => UnitFactor * 0.5f;
        /// <summary>
        /// Both setters invoke onResize only when the value actually changes.
        /// </summary>
        public float UnitFactor
        {
            get => unitFactor;
            set
            {
                if (unitFactor != value)
                {
                    unitFactor = value;
                    OnResize();
                }
            }
        }
        public float InverseUnitFactor => 1f / unitFactor;

        public Vector2Int Size
        {
            get => size; set
            {
                if (size != value)
                {
                    size = value;
                    OnResize();
                }
            }
        }

        public AstarGrid StaticGrid { get => staticGrid; set => staticGrid = value; }
        /// <summary>
        /// Every read of this getter rebuilds the whole dynamic grid before returning it.
        /// </summary>
        public AstarGrid DynamicGrid { get { BuildDynamic(); return dynamicGrid; } set => dynamicGrid = value; }
        public List<IAstarObstacle> Obstacles { get => obstacles; set => obstacles = value; }
        public List<Collider> StaticColliders { get => staticColliders; set => staticColliders = value; }

        void Awake()
        {
            UpdateMatrix();
        }
        private void OnEnable()
        {
            UpdateMatrix();
            BuildStatic();
            BuildDynamic();

            // Registration happens after the first builds, so the list holds only maps that
            // already have grids.
            maps.Add(this);

        }

        private void OnDisable()
        {
            maps.Remove(this);
        }

        private void Update()
        {
            if (!UseUpdate) return;

            UpdateMatrix();

            AstarProfiler.Begin(false);

            if (isDirtyStaticGrid)
            {
                isDirtyStaticGrid = false;
                BuildStatic();
            }

            BuildDynamic();

            AstarProfiler.End();
        }

        void UpdateMatrix()
        {
            localToWorldMatrix = transform.localToWorldMatrix;
            worldToLocalMatrix = transform.worldToLocalMatrix;
        }

        public IAstarObstacle FindObstacle(Vector2Int pos)
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                var p = obstacles[i];
                if (p.Contains(pos)) { return p; }
            }
            return null;
        }

        /// <summary>
        /// Walks from the end of the Priority-sorted list and stops after the first override
        /// obstacle, so obstacles earlier in the list are masked at that position; the result is a
        /// pooled list, which other code here releases with using.
        /// </summary>
        public PList<IAstarObstacle> FindObstacles(Vector2Int pos)
        {
            var result = PList.Take<IAstarObstacle>();

            for (int i = obstacles.Count - 1; i > -1 ; i--)
            {
                var p = obstacles[i];
                if (p.Contains(pos))
                {
                    result.Add(p);
                    if (p.IsOverride) break;
                }
            }

            return result;
        }

        private void Resize()
        {
            onResize.Invoke(this);
        }

        void OnResize()
        {
            Resize();
        }

        public void AddObstacle(IAstarObstacle obs)
        {
            obstacles.Add(obs);
            // Keeps the list in ascending Priority; List.Sort is not stable, so obstacles with
            // equal priority can change their relative order.
            obstacles.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        }

        public void RemoveObstacle(IAstarObstacle obs)
        {
            obstacles.Remove(obs);
        }

        /// <summary>
        /// With no obstacles only the static grid is merged; with tags the given grid is rebuilt in
        /// place; otherwise the shared dynamic grid is rebuilt and merged in, returning false on a
        /// size mismatch.
        /// </summary>
        public bool MergeFromDynamic(AstarGrid grid, string[] tags)
        {
            if (obstacles.Count == 0) return MergeFromStatic(grid);
            if (tags != null)
                BuildDynamic(ref grid, tags);
            else
            {
                BuildDynamic();
                if (!dynamicGrid.MergeTo(grid))
                {
                    Debug.LogError(
                        $"Can't merge from static grid " +
                        $"between dynamicGrid(size:{dynamicGrid.Size.x}x{dynamicGrid.Size.y}) " +
                        $"and srcGrid(size:{grid.Size.x}x{grid.Size.y})");
                    return false;
                }
            }

            return true;
        }


        [Button(useRecord = true)]
        public void BuildDynamic()
        {
            BuildDynamic(ref dynamicGrid, null);
        }
        /// <summary>
        /// Order matters: the grid is regenerated if its size differs, cleared, receives the static
        /// grid, and only then gets the obstacles applied on top.
        /// </summary>
        public void BuildDynamic(ref AstarGrid dynamicGrid, string[] tags)
        {
            if (dynamicGrid == null) dynamicGrid = new AstarGrid();
            var grid = dynamicGrid;
            if (grid.Size != Size) grid.Generate(Size);

            grid.useDiagonalBlock = useDiagonalBlock;
            grid.Clear();
            this.MergeFromStatic(grid);

            ApplyObstacles(grid, tags, obstacles, 0);
        }

        void ApplyObstacles(AstarGrid grid, string[] tags, IList<IAstarObstacle> inputList, int addPrice)
        {
            if (inputList.IsEmpty()) return;

            for (int i = 0; i < inputList.Count; i++)
            {
                // An untagged obstacle is always applied; a tagged one only when its tag is in
                // tags. Example: tags null skips "Door", while tags {"Door"} applies it.
                if (inputList[i].Tag.IsExists() && (tags.IsEmpty() || !tags.Contains(inputList[i].Tag))) continue;

                // A chain A→B→C applies A, links A to B, applies B, links B to C, and the final
                // ApplyObstacle after the loop applies C.
                if (inputList[i] is IAstarObstacleLink)
                {
                    var link = (IAstarObstacleLink)inputList[i];
                    var nowCell = grid.Get(link.Position);

                    if (link.Link != null)
                    {
                        var nextLink = link;
                        var nextCell = grid.Get(nextLink.Position);

                        while (link.Link != null)
                        {
                            ApplyObstacle(link, nowCell, addPrice);

                            nextLink = link.Link;
                            nextCell = grid.Get(nextLink.Position);

                            grid.AddLink(nowCell, nextCell, linkDistancePriceFactor);

                            link = nextLink;
                            nowCell = nextCell;
                        }
                    }
                    ApplyObstacle(link, nowCell, addPrice);
                }
                else if (inputList[i] is IAstarObstacleList)
                {
                    // Nested obstacle lists recurse with the same tag filter and an addPrice of 0.
                    ApplyObstacles(grid, tags, (IList<IAstarObstacle>)inputList[i], 0);
                }
                else
                {
                    ApplyObstacle(grid, inputList[i], addPrice);
                }
            }
        }
        static void ApplyObstacle(AstarGrid grid, IAstarObstacle input, int addPrice) => ApplyObstacle(input, grid.Get(input.Position), addPrice);

        /// <summary>
        /// An override replaces the cell's flags and price, but keeps its tag when it is a warning;
        /// a non-warning without override adds to the price, ORs the flags and keeps the first tag;
        /// a non-override warning changes nothing; null cells are ignored.
        /// </summary>
        internal static void ApplyObstacle(IAstarObstacle input, AstarCell cell, int addPrice)
        {
            if (cell != null)
            {
                if (input.IsOverride)
                {
                    cell.Block = input.Block;
                    cell.Blind = input.Blind;
                    cell.Price = input.Price;
                    if (!input.IsWarning) cell.Tag = input.Tag;
                }
                else if (!input.IsWarning)
                {
                    cell.Price += input.Price + addPrice;
                    cell.Block |= input.Block;
                    cell.Blind |= input.Blind;
                    cell.Tag = cell.Tag ?? input.Tag;
                }
            }   
        }

        public void AddDynamicStatic(UnityEngine.Collider collider)
        {
            if (collider && !staticObstacleColliders.Contains(collider))
            {
                staticObstacleColliders.Add(collider);
                // Only marks dirty when a static grid exists; otherwise the collider is picked up
                // by the next BuildStatic.
                if (staticGrid != null)
                    isDirtyStaticGrid = true;
            }
        }

        public bool MergeFromStatic(AstarGrid grid)
        {
            // With no static sources the grid is left untouched and success is reported.
            if (staticObjects.Count == 0 && staticColliders.Count == 0 && staticObstacleColliders.Count == 0) return true;

            if (staticGrid == null || staticGrid.cells == null || staticGrid.cells.Length == 0) { BuildStatic(); }

            if (!staticGrid.MergeTo(grid))
            {
                Debug.LogError(
                    $"Can't merge from static grid " +
                    $"between staticGrid(size:{staticGrid.Size.x}x{staticGrid.Size.y}) " +
                    $"and srcGrid(size:{grid.Size.x}x{grid.Size.y})");
                return false;
            }
            return true;
        }

        [Button(useRecord = true)]
        public void EditorBuildStatic()
        {
            // Dropping the grid forces BuildStatic to allocate a fresh one.
            staticGrid = null;

            BuildStatic();
        }

        public void BeforeStaticBuild()
        {
            SLog.Debug("BuildTest", "BeforeStaticBuild");

            // Example: gizmoSizeX (-5,15), gizmoSizeY (0,10) and unitFactor 0.1 give size 20x10;
            // children move +0.5 on local x and the map moves -0.5, so the grid origin sits at the
            // minimum x extent.
            var size = new Vector2Int(gizmoSizeX.y - gizmoSizeX.x, gizmoSizeY.y - gizmoSizeY.x);
            if (Size != size)
                Size = size;

            var pos = transform.position.ToV2IntXZ();

            var count = transform.childCount;
            for (int i = 0; i < count; i++)
            {
                transform.GetChild(i).localPosition += new Vector3(
                    -(gizmoSizeX.x * UnitFactor),
                    0f,
                    0f
                );

            }
            transform.localPosition += new Vector3(
                gizmoSizeX.x * unitFactor,
                0f, 0f
            );
        }

        /// <summary>
        /// Gathers the listed colliders, the colliders under staticObjects and the added obstacle
        /// colliders, then for each cell casts a box downward and records price, block, blind and
        /// tag from the hits that belong to that set.
        /// </summary>
        public void BuildStatic()
        {
            if (staticGrid == null) staticGrid = new AstarGrid();

            using (var colliders = PList.ToPList(staticColliders))
            {
                using (var tempColliders = PList.Take<Collider>())
                {
                    for (int i = 0; i < staticObjects.Count; i++)
                    {
                        staticObjects[i].GetComponentsInChildren<Collider>(tempColliders);
                        colliders.AddRange(tempColliders);
                    }
                }

                colliders.AddRange(staticObstacleColliders);

                var grid = staticGrid;
                if (grid.Size != Size) grid.Generate(Size);
                // Nothing to cast against: the grid keeps its size but is not cleared.
                if (colliders.Count == 0) return;

                var p = transform.position.AddY(0);
                var rotation = transform.rotation;

                // The colliders' original local positions are saved here and restored after the
                // cast loop, undoing the position write below.
                var localPositions = new Vector3[colliders.Count];
                for (int i = 0; i < colliders.Count; i++)
                {
                    if (!colliders[i]) continue;

                    Transform ctrans = colliders[i].transform;
                    localPositions[i] = ctrans.localPosition;
                    ctrans.position = ctrans.position.AddY(0);
                }

                grid.Clear();

                // NonAlloc casts return at most the buffer length, so hits beyond 200 per cell are
                // dropped.
                RaycastHit[] hittedArray = new RaycastHit[200];
                var objects = new List<AstarObstacle>();

                // Half a cell plus twice the contact offset on x and z; with unitFactor 0.1 and an
                // offset of 0.01 the half size is (0.07, 0.05, 0.07).
                Vector3 halfSize = Vector3.one * HalfUnitFactor;
                halfSize.x += staticContactOffset * 2;
                halfSize.z += staticContactOffset * 2;

                Vector3 downDirection = rotation * Vector3.down;

                for (int x = 0; x < Size.x; x++)
                {
                    for (int y = 0; y < Size.y; y++)
                    {
                        Vector3 vec = new Vector3(x * UnitFactor, 100, y * UnitFactor);
                        vec = p + rotation * vec;

                        // Starts 100 units above the cell along the map's up axis and travels 100
                        // - UnitFactor down, over all layers and ignoring triggers.
                        int length = Physics.BoxCastNonAlloc(vec, halfSize, downDirection, hittedArray, rotation, 100 - UnitFactor, ~0, QueryTriggerInteraction.Ignore);

                        bool isSucceed = false;
                        float maxHittedPriceHeight = 0;
                        // Block and blind start true and are ANDed with each hit obstacle, so hits
                        // from plain colliders alone leave the cell blocked and blind.
                        bool cellBlock = true;
                        bool cellBlind = true;
                        string cellTag = null;

                        for (int i = 0; i < length; i++)
                        {
                            if (colliders.Contains(hittedArray[i].collider))
                            {
                                isSucceed = true;
                                var price = (hittedArray[i].point.y / UnitFactor) * staticPricePerHeight;

                                var obs = hittedArray[i].collider.GetComponent<AstarObstacle>();
                                if (obs)
                                {
                                    obs.enabled = false;
                                    price = Mathf.Max(price, obs.Price);

                                    cellBlock = cellBlock && obs.Block;
                                    cellBlind = cellBlind && obs.Blind;
                                    cellTag = obs.Tag;

                                    if (!objects.Contains(obs))
                                    {
                                        // Box and sphere obstacles are expanded once per build
                                        // into their cell list; each entry is written to its own
                                        // cell, and then the obstacle is disposed.
                                        if (obs is AstarObstacleBox ||
                                            obs is AstarObstacleSphere)
                                        {
                                            objects.Add(obs);

                                            var listobs = obs.GetObstacle() as IAstarObstacleList;
                                            if (listobs != null)
                                            {
                                                for (int j = 0; j < listobs.Count; j++)
                                                {
                                                    var o = listobs[j];

                                                    ApplyStaticCell(grid, o.Position.x, o.Position.y, o.Price, o.Block, o.Blind, o.IsWarning, cellTag);
                                                }
                                                obs.Dispose();
                                            }
                                        }
                                    }
                                }
                                maxHittedPriceHeight = Mathf.Max(maxHittedPriceHeight, price);
                            }
                        }

                        if (isSucceed)
                        {
                            // The cell gets the highest price among its hits, never as a warning.
                            ApplyStaticCell(grid, x, y, maxHittedPriceHeight, cellBlock, cellBlind, false, cellTag);
                        }
                    }
                }

                for (int i = 0; i < colliders.Count; i++)
                {
                    if (!colliders[i]) continue;

                    Transform ctrans = colliders[i].transform;
                    ctrans.localPosition = localPositions[i];
                }
            }
        }
        /// <summary>
        /// IsClosed marks a cell written earlier: the first write replaces its state, later writes
        /// OR the flags, keep the max price and the first tag, and warnings only raise the price.
        /// Example: blocked at 20, then unblocked at 30, stays blocked at 30.
        /// </summary>
        static void ApplyStaticCell(AstarGrid grid, int x, int y, float cellPrice, bool cellBlock, bool cellBlind, bool isWarning, string tag)
        {
            var cell = grid.Get(grid.GetIndex(x, y));
            if (cell == null) return;

            if (isWarning)
            {
                cell.Price = Mathf.Max(cell.Price, (int)cellPrice);
            }
            else if (cell.IsClosed)
            {
                cell.Block |= cellBlock;
                cell.Blind |= cellBlind;
                cell.Price = Mathf.Max(cell.Price, (int)cellPrice);
                cell.Tag = cell.Tag ?? tag;
            }
            else
            {
                cell.Block = cellBlock;
                cell.Blind = cellBlind;
                cell.Price = (int)cellPrice;
                cell.IsClosed = true;
                cell.Tag = cell.Tag ?? tag;
            }
        }

        /// <summary>
        /// Tests positions in the order LoopUtils.SquareCircle yields them and returns the first
        /// one in the grid that is unblocked with a price under 100. The post-decrement means
        /// loopCount + 1 positions are tested, and each DynamicGrid read rebuilds the grid.
        /// </summary>
        public bool FindAvailablePosition(Vector2Int gridMyPosition, out Vector2Int gridPos, int loopCount = 100)
        {
            foreach (var p in LoopUtils.SquareCircle(gridMyPosition))
            {
                var cell = DynamicGrid.Get(p);
                if (cell != null && !cell.Block && cell.Price < 100)
                {
                    gridPos = p;
                    return true;
                }
                if (loopCount-- == 0) break;
            }

            gridPos = default(Vector2Int);
            return false;
        }

        /// <summary>
        /// The conversions use matrices cached by Awake, OnEnable and Update, so transform changes
        /// made later in the frame take effect only after the next refresh.
        /// </summary>
        public Vector3 LocalToWorldPosition(Vector3 position)
        {
            return RealLocalToWorldPosition(position);
        }
        public Vector3 RealLocalToWorldPosition(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint(position);
        }

        public Vector3 WorldToLocalVector(Vector3 vector)
        {
            return worldToLocalMatrix.MultiplyVector(vector);
        }
        public Vector3 LocalToWorldVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 WorldToLocalPosition(Vector3 position)
        {
            return WorldToRealLocalPosition(position);
        }

        public Quaternion WorldToLocalRotation(Quaternion rotation)
        {
            return worldToLocalMatrix.rotation * rotation;
        }
        public Quaternion LocalToWorldRotation(Quaternion rotation)
        {
            return localToWorldMatrix.rotation * rotation;
        }
        Vector3 WorldToRealLocalPosition(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint(position);
        }
        /// <summary>
        /// Scales by 1/unitFactor before the XZ conversion; with 0.1, local (1.04, y, 0.26) becomes
        /// (10.4, 2.6).
        /// </summary>
        public Vector2Int LocalToGridPosition(Vector3 position)
        {
            return (position * InverseUnitFactor).ToV2RoundIntXZ();
        }
        public Vector2Int WorldToGridPosition(Vector3 position)
        {
            return (WorldToLocalPosition(position) * InverseUnitFactor).ToV2RoundIntXZ();
        }
        public Vector3 GridToLocalPosition(Vector2Int position)
        {
            // With unitFactor 0.1, grid (10, 3) gives local x 1.0 and z 0.3.
            return position.ToV3XZ() * UnitFactor;
        }
        public Vector3 GridToWorldPosition(Vector2Int position)
        {
            return LocalToWorldPosition(GridToLocalPosition(position));
        }

        /// <summary>
        /// Measured in map-local space, so the map's scale changes the result compared with a world
        /// distance.
        /// </summary>
        public float Distance(Vector3 position1, Vector3 position2)
        {
            return Vector3.Distance(WorldToLocalPosition(position1), WorldToLocalPosition(position2));
        }
    }
}
