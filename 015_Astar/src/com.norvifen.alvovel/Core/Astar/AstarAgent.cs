/*
 * Runs repeated A* path searches for a scene object on the grid of the AstarMap it belongs to, and
 * exposes the result as a list of positions plus the matching cells. StartSearch stores a target
 * and starts a coroutine that fills the grid, then runs the AstarAlgorithm iterator either on a
 * thread-pool task or in time-sliced frames, and finally builds Path and raises PathVersion. While
 * IsSearching stays true, Update starts a new search when the last one failed, the agent's or
 * target's cell changed, or a re-search interval elapsed. The map, grid and algorithm are created
 * lazily by Init, which each entry point calls first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Profiling;

namespace AlvoVel.Astar
{

    [SelectionBase]
    [DefaultExecutionOrder(100)]
    public class AstarAgent : SMonoBehaviour
    {
        private const string TAG = "AstarAgent";

        [System.Serializable]
        public class AstarControllerEvent : UnityEvent<AstarAgent>
        {
        }

        /// <summary>
        /// Static registry shared by all agents: OnEnable adds each enabled agent and OnDisable
        /// removes it.
        /// </summary>
        public static List<AstarAgent> all { get; private set; } = new List<AstarAgent>();

        private static int multiThreadId;

        /// <summary>
        /// Grid 정보 셋팅하기 전 델리게이트.
        /// </summary>
        public event System.Action<AstarGrid> onBuildGrid;

        public AstarMap Map
        {
            get => map;
            set => map = value;
        }
        private AstarMap map;

        [SerializeField]
        private bool buildSimplyPath = true;
        [UnityEngine.Header("Setting")]
        [SerializeField]
        private bool autoIncludeStaticObject;
        [SerializeField]
        private bool autoIncludeDynamicObject;
        [SerializeField]
        private string[] includeTag;

        [UnityEngine.Header("Search")]
        [SerializeField]
        private int availablePrice = 1000;
        [SerializeField]
        private bool useDiagonalBlock = true;
        [SerializeField]
        private float useHeadingPrice = 1f;
        [SerializeField]
        private float searchIntervalOnFailed = 0f;
        [SerializeField]
        private bool useSearchClosePointOnFailed = true;

        [UnityEngine.Header("Multithreading")]
        [SerializeField]
        private bool useMultiThread = true;
        [SerializeField]
        private short multiThreadingTimeout = 1000;

        [UnityEngine.Header("Continous Search")]
        [SerializeField]
        private float intervalReSearch = 0.1f;
        [SerializeField]
        private bool useReSearchChangedMyPosition = true;
        [SerializeField]
        private bool useReSearchChangedTargetPosition = true;

        [UnityEngine.Header("Continous Search")]
        [SerializeField]
        private bool incrementSearch = true;
        /// <summary>
        /// Compared with elapsed TotalMilliseconds, so the default of 1 lets one slice of search
        /// run about one millisecond before yielding.
        /// </summary>
        [SerializeField]
        private float incrementSearchTimeInFrame = 1;
        UpdateTimeChecker searchOnFailed;

        public AstarControllerEvent onSearchBefore;
        public AstarControllerEvent onSearchAfter;
        public AstarControllerEvent onSuccess;
        public AstarControllerEvent onFailed;
        public AstarControllerEvent onChangedTargetPosition;

        /// <summary>
        /// 서치하고자 하는 목적지 좌표값
        /// </summary>
        private Vector3 targetPosition;
        public Vector3 TargetPosition => targetPosition;

        private bool useWorldScale = false;

        public int testLopp2 = 10000;

        /// <summary>
        /// 경로가 변경되면 +1 씩 갱신되는 참조값.
        /// </summary>
        public int PathVersion
        {
            get;
            private set;
        }

        public List<Vector3> Path { get; private set; } = new List<Vector3>();
        public List<AstarCell> PathCell { get; private set; } = new List<AstarCell>();

        public AstarAlgorithm Algorithm
        {
            get => algorithm;
            set => algorithm = value;
        }
        private AstarAlgorithm algorithm;

        public AstarGrid Grid
        {
            get => grid;
            set => grid = value;
        }
        private AstarGrid grid;

        /// <summary>
        /// Builds a matrix at the world position of the centre of the agent's grid cell, using the
        /// map's rotation and a scale of one cell unit.
        /// </summary>
        public UnityEngine.Matrix4x4 localToGridMatrix
        {
            get
            {
                Vector3 cellPosition = Map.GridToWorldPosition(Map.WorldToGridPosition(transform.position));
                return UnityEngine.Matrix4x4.TRS(cellPosition, Map.transform.rotation, Vector3.one * Map.UnitFactor);
            }
        }

        public UnityEngine.Matrix4x4 localToGridMatrixNoRotation
        {
            get
            {
                // The offset snaps the agent onto its cell centre: with UnitFactor 1 and local x
                // 2.3, (2.8 % 1) is 0.8, so v.x becomes -0.3 and the point lands on 2.0.
                var v = Map.transform.worldToLocalMatrix.MultiplyPoint(transform.position).ResetY();
                v.x = -((v.x + Map.UnitFactor * 0.5f) % Map.UnitFactor) + Map.UnitFactor * 0.5f;
                v.z = -((v.z + Map.UnitFactor * 0.5f) % Map.UnitFactor) + Map.UnitFactor * 0.5f;

                return UnityEngine.Matrix4x4.TRS(transform.position, Quaternion.identity, transform.lossyScale)
                    * UnityEngine.Matrix4x4.Translate(v)
                    * UnityEngine.Matrix4x4.Scale(Vector3.one * Map.UnitFactor);
            }
        }

        public bool AutoIncludeStaticObject { get => autoIncludeStaticObject; set => autoIncludeStaticObject = value; }
        public bool AutoIncludeDynamicObject { get => autoIncludeDynamicObject; set => autoIncludeDynamicObject = value; }

        public bool UseReSearchChangedTargetPosition { get => useReSearchChangedTargetPosition; set => useReSearchChangedTargetPosition = value; }
        public bool UseReSearchChangedMyPosition { get => useReSearchChangedMyPosition; set => useReSearchChangedMyPosition = value; }
        public int AvailablePrice { get => availablePrice; set => availablePrice = value; }
        public bool IncrementSearch { get => incrementSearch; set => incrementSearch = value; }

        /// <summary>
        /// With a world-space target the stored value is converted into map-local space; otherwise
        /// it is already map-local.
        /// </summary>
        public Vector3 LocalTargetPosition => useWorldScale ? Map.WorldToLocalPosition(targetPosition) : TargetPosition;
        public Vector3 LocalMyPosition => Map.WorldToLocalPosition(transform.position);
        public Quaternion LocalMyRotation => Map.WorldToLocalRotation(transform.rotation);
        public Vector2Int GridTargetPosition => Map.LocalToGridPosition(LocalTargetPosition);
        public Vector2Int GridMyPosition => Map.LocalToGridPosition(LocalMyPosition);
        /// <summary>
        /// Null until Init has created the algorithm and its grid.
        /// </summary>
        public AstarCell GridMyCell => algorithm != null && algorithm.Grid != null ? algorithm.Grid.Get(GridMyPosition) : null;

        /// <summary>
        /// 마지막으로 서치한 좌표
        /// </summary>
        public Vector3 LastSearchedPosition { get; private set; }

        public bool BuildSimplyPath
        {
            get => buildSimplyPath;
            set => buildSimplyPath = value;
        }

        public bool IsSearching { get; private set; }

        /// <summary>
        /// True while the algorithm is in the Init or Running state; Update and _SearchProcess use
        /// it to avoid starting a second search over one in progress.
        /// </summary>
        public bool IsSearchProcessing => algorithm != null
                    && (algorithm.workType == AstarAlgorithm.WorkType.Running || algorithm.workType == AstarAlgorithm.WorkType.Init);

        public bool IsSuccess { get; private set; }

        public string[] IncludeTag { get => includeTag; set => includeTag = value; }

        private void OnEnable()
        {
            AstarProfiler.Begin(true);
            map = null;
            // State is reset and OnResize subscribed only when TakeMap reports success; the agent
            // is listed in all either way.
            if (AstarMap.TakeMap(gameObject, ref map))
            {
                IsSuccess = false;
                beforeSearchTime = -beforeSearchTime;
                Path.Clear();
                Map.onResize.AddListener(OnResize);
            }
            all.Add(this);
            searchOnFailed = new UpdateTimeChecker(searchIntervalOnFailed, false);
            AstarProfiler.End();
        }

        /// <summary>
        /// Clearing IsSearching also stops a worker task or time-sliced loop, since both check it
        /// between steps and reset the algorithm when it is false.
        /// </summary>
        private void OnDisable()
        {
            AstarProfiler.Begin(true);
            if (Map)
            {
                Map.onResize.RemoveListener(OnResize);
            }
            IsSearching = false;
            searchProcess = null;
            algorithm?.Reset();
            algorithm?.ResetUsedLink();
            all.Remove(this);
            AstarProfiler.End();
        }

        float beforeSearchTime;
        Vector2Int searchedGoal;

        Coroutine searchProcess;

        /// <summary>
        /// A pending ForceSearch waits until the algorithm leaves the Running state; otherwise,
        /// once no search is in progress, the checks below are tried in order and the first match
        /// starts a new search.
        /// </summary>
        private void Update()
        {
            AstarProfiler.Begin(true);
            if (IsSearching)
            {
                if (forceSearch)
                {
                    if (algorithm.workType != AstarAlgorithm.WorkType.Running)
                    {
                        forceSearch = false;
                        _StartSearchProcess();
                    }
                }
                else if (!IsSearchProcessing)
                {
                    if (searchOnFailed.Can)
                    {
                        // The grid is refreshed before the checks, so IsAvailablePath judges the
                        // last path against current obstacles.
                        BuildIncludeGrid();
                    }

                    if (!IsSuccess || !algorithm.IsAvailablePath())
                    {
                        _StartSearchProcess();
                    }
                    else if (useReSearchChangedMyPosition && GridMyPosition != algorithm.Start)
                    {
                        _StartSearchProcess();
                    }
                    else if (useReSearchChangedTargetPosition && GridTargetPosition != searchedGoal)
                    {
                        _StartSearchProcess();
                    }
                    else if (intervalReSearch > 0 && Time.time - beforeSearchTime >= intervalReSearch)
                    {
                        _StartSearchProcess();
                    }
                }
            }

            AstarProfiler.End();
        }

        /// <summary>
        /// A map resize must regenerate the grid to the new size before a running agent searches
        /// again.
        /// </summary>
        private void OnResize(AstarMap map)
        {
            Init();
            if (IsSearching)
            {
                _StartSearchProcess();
            }
        }

        /// <summary>
        /// Lazily creates the map, grid and algorithm, and copies the tag and diagonal settings
        /// into them each time.
        /// </summary>
        internal void Init()
        {
            if (map == null) map = GetComponentInParent<AstarMap>();
            if (grid == null) grid = new AstarGrid();
            if (algorithm == null) algorithm = new AstarAlgorithm(grid);

            algorithm.includeTag = includeTag;

            // The grid is regenerated to the map size only while no search coroutine is active, so
            // a running search never sees its grid resized.
            if (searchProcess == null) grid.Generate(Map.Size);
            grid.useDiagonalBlock = useDiagonalBlock;
        }

        /// <summary>
        /// The flag says whether position is in world space; LocalTargetPosition and BuildPath read
        /// it later.
        /// </summary>
        public void StartSearch(Vector3 position, bool isWorld, bool force = false)
        {
            Init();
            targetPosition = position;

            useWorldScale = isWorld;

            // The non-short-circuit | evaluates both operands; when a search is already running
            // and force is false, only the target changes and Update notices the new goal cell.
            if (!IsSearching | force)
            {
                _StartSearchProcess();
            }
        }

        [Button]
        public void StopSearch()
        {
            IsSearching = false;
            onFailed.Invoke(this);
        }

        [Button]
        public void ForceSearch()
        {
            if (IsSearching)
            {
                forceSearch = true;
            }
        }

        private bool forceSearch;

        /// <summary>
        /// 서치를 강제로 즉시(동기 방식) 수행합니다.
        /// </summary>
        private void SearchNow()
        {
            var it = _SearchProcess();
            while (it.MoveNext())
            {
            }
        }

        /// <summary>
        /// When a search is already active the request becomes a forced search for Update to start
        /// later, so two coroutines never drive one algorithm.
        /// </summary>
        private void _StartSearchProcess()
        {
            if (searchProcess != null || IsSearchProcessing)
            {
                ForceSearch();
                return;
            }
            RestartCoroutine(ref searchProcess, _SearchProcess());
        }

        private IEnumerator _SearchProcess()
        {
            if (IsSearchProcessing)
                yield break;
            //수행 시간 측정 시작
            AstarProfiler.Begin();

            Profiler.BeginSample("Search:Init");

            Init();

            // 서치 중이라고 마킹
            IsSearching = true;

            beforeSearchTime = Time.time;

            // Obstacles are merged into the grid before Start and Goal are set, so the search runs
            // against the current state of the map.
            BuildIncludeGrid(algorithm.Grid);

            Vector3 targetPos = TargetPosition;

            // 서치 이벤트 호출
            onSearchBefore.Invoke(this);

            // 서치를 시작함
            bool success;

            algorithm.AvailablePrice = availablePrice;
            algorithm.Start = GridMyPosition;
            // searchedGoal records the requested goal cell; Update compares it with the target
            // cell to detect a moved target, and BuildPath compares it with the goal actually
            // reached.
            algorithm.Goal = searchedGoal = GridTargetPosition;

            if (useHeadingPrice > 0.0f)
            {
                // The forward vector is taken into map-local space, flattened, normalised and
                // turned into a whole-cell XZ offset from the start cell.
                var headingDir = map.WorldToLocalVector(transform.forward).ResetY().normalized.ToV2RoundIntXZ();
                var targetCell = algorithm.Start + headingDir;
                var targetCellObject = algorithm.Grid.Get(targetCell);
                algorithm.HeadingCell = targetCellObject;
                algorithm.HeadingCellPower = useHeadingPrice;
            }

            // 수행 시간 측정 종료
            Profiler.EndSample();

            // 서치 수행
            Profiler.BeginSample("Search:Run");

            var handler = algorithm.SearchProcess(useSearchClosePointOnFailed);

            if (useMultiThread)
            {
                bool complete = false;
                bool timedOut = false;

                // Profiler samples are closed before waiting across frames, because Unity requires
                // BeginSample and EndSample within one frame.
                AstarProfiler.End();
                Profiler.EndSample();
                var start = Time.time;
                Task t = Task.Run(async () =>
                {
                    var frameStart = System.DateTime.Now;
                    // The worker runs at lowest priority so the search competes less with the main
                    // thread.
                    System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                    int loopCounter = 0;
                    while (handler.MoveNext())
                    {
                        if (!IsSearching || timedOut)
                        {
                            algorithm?.Reset();
                            break;
                        }

                        // The clock is read only once every 1000 steps; if the slice exceeded
                        // incrementSearchTimeInFrame milliseconds the task pauses for about a
                        // millisecond.
                        if (incrementSearch && loopCounter++ > 1000)
                        {
                            loopCounter = 0;
                            var deltaTime = (DateTime.Now - frameStart).TotalMilliseconds;
                            if (incrementSearch && deltaTime > incrementSearchTimeInFrame)
                            {
                                await Task.Delay(1);
                                frameStart = DateTime.Now;
                            }
                        }
                    }
                    complete = true;
                });

                // The coroutine polls once per frame until the task ends or the timeout in seconds
                // passes.
                while (!(complete || t.IsCompleted || Time.time - start >= multiThreadingTimeout))
                {
                    yield return null;
                }
                // Setting timedOut makes the worker reset the algorithm and stop at its next step;
                // the coroutine then waits for the task to finish before reading the result.
                timedOut = true;
                while (!t.IsCompleted) yield return null;

                AstarProfiler.Begin();
                Profiler.BeginSample("Search:Run");
            }
            else
            {
                var start = System.DateTime.Now;
                int loopCounter = 0;
                bool canNext = true;

                while (canNext)
                {
                    if (!IsSearching)
                    {
                        algorithm?.Reset();
                        break;
                    }
                    canNext = handler.MoveNext();
                    loopCounter++;
                    var deltaTime = (DateTime.Now - start).TotalMilliseconds;
                    // A frame is yielded only when more steps remain, so a search that finishes
                    // exactly at the time limit completes without an extra frame.
                    if (incrementSearch && deltaTime > incrementSearchTimeInFrame && canNext)
                    {
                        AstarProfiler.End();
                        Profiler.EndSample();
                        yield return null;
                        Profiler.BeginSample("Search:Run");
                        AstarProfiler.Begin();
                        loopCounter = 0;
                        start = System.DateTime.Now;
                    }
                }
                AstarProfiler.End();
            }

            // Success is read from the algorithm's final state, so a search cut short by
            // StopSearch, disabling or timeout counts as a failure.
            success = algorithm.workType == AstarAlgorithm.WorkType.Success;
            // 서치가 성공했을 경우
            if (success)
            {
                IsSuccess = success;
                // onSearchAfter fires before the path is simplified and converted, so handlers see
                // the algorithm's raw result.
                onSearchAfter.Invoke(this);
                if (buildSimplyPath) algorithm.BuildSimplyPath();
                BuildPath();
                // PathVersion rises after Path is rebuilt, so a listener that compares versions
                // reads a complete path.
                PathVersion++;
                onSuccess.Invoke(this);
            }
            // 실패한 경우
            else
            {
                // Path였을 경우는 성공했던 Path일 경우 Version을 하나 상승시켜야 한다.
                if (IsSuccess)
                {
                    PathVersion++;
                    IsSuccess = false;
                }
                Path.Clear();
                onFailed.Invoke(this);
            }
            LastSearchedPosition = targetPos;
            searchProcess = null;
            Profiler.EndSample();

            AstarProfiler.End();
        }

        float lastBuildTime;
        /// <summary>
        /// Static, so it is shared by all agents: with a nonzero buildDelay only one agent can
        /// rebuild a grid in each frame.
        /// </summary>
        static int BUILD_TIMING_FRAME = 0;

        private void BuildIncludeGrid(AstarGrid grid)
        {
            Init();

            // With buildDelay 0 the grid is rebuilt on every call; otherwise a call is skipped
            // until the delay has passed or when another agent already built this frame.
            if (buildDelay != 0)
            {
                if (lastBuildTime >= Time.time)
                {
                    return;
                }
                else if (Time.frameCount == BUILD_TIMING_FRAME)
                {
                    return;
                }
                BUILD_TIMING_FRAME = Time.frameCount;
            }

            if (onBuildGrid != null)
            {
                onBuildGrid.Invoke(grid);
            }
            else
            {
                // lastBuildTime is updated only on this automatic path; the onBuildGrid path does
                // not set it.
                lastBuildTime = Time.time + buildDelay;
                if (autoIncludeDynamicObject || autoIncludeStaticObject)
                {
                    // The grid is cleared before merging; with both flags set only dynamic objects
                    // are merged, filtered by includeTag.
                    grid.Clear();
                    if (autoIncludeDynamicObject)
                    {
                        Map.MergeFromDynamic(grid, includeTag);
                    }
                    else if (autoIncludeStaticObject)
                    {
                        Map.MergeFromStatic(grid);
                    }
                }
            }
        }

        public void BuildIncludeGrid()
        {
            Init();
            BuildIncludeGrid(algorithm.Grid);
        }

        [SerializeField]
        private float buildDelay = 0;
        /// <summary>
        /// The endpoints are the agent's real position and the exact target rather than cell
        /// centres; only the inner cells become cell-centre positions.
        /// </summary>
        private void BuildPath()
        {
            Path.Clear();

            Path.Add(LocalMyPosition);

            // The loop skips the first and last cells, so a path of one cell gives just the start
            // and end points.
            for (int i = 1; i < algorithm.Path.Count - 1; i++)
            {
                Path.Add(Map.GridToLocalPosition(algorithm.Path[i].Position));
            }


            // When the algorithm fell back to a nearer cell, for example with
            // useSearchClosePointOnFailed, the path ends at that cell's centre instead of the
            // unreachable target.
            Path.Add(algorithm.Goal == searchedGoal ? LocalTargetPosition : Map.GridToLocalPosition(algorithm.Goal));

            PathCell.Clear();
            PathCell.AddRange(algorithm.Path);

            // Path is built in map-local space and converted to world space only for world-space
            // targets; PathCell stays in grid cells.
            if (useWorldScale)
            {
                var mapMatrix = Map.transform.localToWorldMatrix;
                for (int i = 0; i < Path.Count; i++)
                {
                    Path[i] = mapMatrix.MultiplyPoint(Path[i]);
                }
            }
        }

        /// <summary>
        /// Turns a point from Path into world space; with a world-space target Path already holds
        /// world positions and the point comes back unchanged.
        /// </summary>
        public Vector3 GetWorldPosition(Vector3 position)
        {
            if (useWorldScale)
            {
                return position;
            }
            return Map.LocalToWorldPosition(position);
        }

        /// <summary>
        /// 두 포지션 사이를 검사
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public bool IsPass(Vector3 position, bool buildGrid)
        {
            Init();

            if (buildGrid)
                BuildIncludeGrid();

            algorithm.AvailablePrice = availablePrice;

            Vector2Int localPosEnd = Map.WorldToGridPosition(position);
            return algorithm.IsThroughPath(GridMyPosition, localPosEnd);
        }
        /// <summary>
        /// Same check with a temporary cost limit; availablePrice is written back after the query
        /// so later searches keep the configured limit.
        /// </summary>
        public bool IsPass(Vector3 position, bool buildGrid, int overrideAvailable)
        {
            Init();

            if (buildGrid)
                BuildIncludeGrid(algorithm.Grid);

            algorithm.AvailablePrice = overrideAvailable;

            Vector2Int localPosEnd = Map.WorldToGridPosition(position);
            var result = algorithm.IsThroughPath(GridMyPosition, localPosEnd);

            algorithm.AvailablePrice = availablePrice;
            return result;
        }

        /// <summary>
        /// Like IsPass, but asks the algorithm's IsSeeThroughPath for the agent's cell and the
        /// target cell.
        /// </summary>
        public bool IsSeeThrough(Vector3 position, bool buildGrid)
        {
            Init();

            if (buildGrid)
                BuildIncludeGrid();

            algorithm.AvailablePrice = availablePrice;

            Vector2Int localPosEnd = Map.WorldToGridPosition(position);
            return algorithm.IsSeeThroughPath(GridMyPosition, localPosEnd);
        }
        /// <summary>
        /// Like IsSeeThrough with a temporary cost limit that is reset to availablePrice before
        /// returning.
        /// </summary>
        public bool IsSeeThrough(Vector3 position, bool buildGrid, int overrideAvailable)
        {
            Init();

            if (buildGrid)
                BuildIncludeGrid(algorithm.Grid);

            algorithm.AvailablePrice = overrideAvailable;

            Vector2Int localPosEnd = Map.WorldToGridPosition(position);
            var result = algorithm.IsSeeThroughPath(GridMyPosition, localPosEnd);

            algorithm.AvailablePrice = availablePrice;
            return result;
        }
    }
}
