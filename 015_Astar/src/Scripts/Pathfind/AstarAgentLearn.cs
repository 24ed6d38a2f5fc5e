/*
 * Learns a per-agent navigation grid by sweeping from the agent's grid position over a source grid
 * and copying each visited cell into buildGrid, which is copied onto the agent's own grid whenever
 * the agent raises onBuildGrid. LateUpdate runs Learning when the agent changes grid cell or the
 * interval has passed. Learning picks the source grid, walks it through
 * SearchChainBuilder.LoopChain with PassAndStore as the per-cell callback, applies early-learn
 * prices and links, then forces a new agent search. closedCell is shared within one pass so each
 * source cell is stored once.
 */
using SLib;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace AlvoVel.Astar
{
    /// <summary>
    /// Execution order 100 makes this LateUpdate run after components with a lower order, within
    /// the same frame phase.
    /// </summary>
    [RequireComponent(typeof(AstarAgent))]
    [DefaultExecutionOrder(100)]
    public class AstarAgentLearn : SMonoBehaviour
    {
        /// <summary>
        /// Width of the sweep passed to LoopChain around the transform's Y heading; the first
        /// extended search replaces it with 360.
        /// </summary>
        [FormerlySerializedAs("viewAngle")]
        [SerializeField] private int learnAngle = 180;
        [FormerlySerializedAs("radius"), FormerlySerializedAs("viewDistance")]
        [SerializeField] private int learnDistance = 10;
        /// <summary>
        /// Seconds between timed learnings; zero or less turns off the timed path, but a change of
        /// grid position can still trigger learning.
        /// </summary>
        [SerializeField] private float learnInterval = 1f;
        [SerializeField] protected bool useReSearchChangeMyPose = true;
        /// <summary>
        /// When set, the first Learning after each enable sweeps the full circle, with a radius of
        /// at least 50 and one extra throw.
        /// </summary>
        [SerializeField] private bool useFirstSearchExtension = true;
        [SerializeField] private int learnThrowCount = 1;

        /// <summary>
        /// Early learning runs in OnEndLearning and raises every buildGrid cell price toward an
        /// estimate taken from the source grid.
        /// </summary>
        [SerializeField] private bool useEarlyLearn = true;
        [SerializeField] private int earlyLearnBlockPrice = 10;
        [SerializeField] private int earlyLearnBlindPrice = 1;
        [SerializeField] private float earlyLearnPriceFactor = 0.1f;

        [Header("Setting")]
        [SerializeField] private AstarAgent agent;

        public AstarAgent Agent { get => agent; set => agent = value; }
        public int LearnDistance { get => learnDistance; set => learnDistance = value; }
        public int LearnAngle { get => learnAngle; set => learnAngle = value; }
        public float LearnInterval { get => learnInterval; set => learnInterval = value; }
        public AstarGrid BuildGrid { get => buildGrid; set => buildGrid = value; }

        /// <summary>
        /// Finds the agent on children first, then on parents, and runs Start so the agent settings
        /// are applied in the editor too.
        /// </summary>
        protected virtual void Reset()
        {
            agent = GetComponentInChildren<AstarAgent>(true);
            if (!agent) agent = GetComponentInParent<AstarAgent>();
            Start();
        }

        protected virtual void OnEnable()
        {
            // Resetting firstSearch makes the extended sweep repeat after each re-enable; early
            // learning stays off until the agent builds its grid again.
            firstSearch = true;
            isEndAgentFirstBuild = false;

            agent.onBuildGrid += OnAgentBuildGrid;
        }

        protected virtual void OnDisable()
        {
            isEndAgentFirstBuild = false;
            agent.onBuildGrid -= OnAgentBuildGrid;
        }

        /// <summary>
        /// Turns off the agent's own object inclusion and its re-search on movement; the re-search
        /// then comes from the ForceSearch call in Learning.
        /// </summary>
        protected virtual void Start()
        {
            AstarProfiler.Begin(false);
            agent.AutoIncludeStaticObject = false;
            agent.AutoIncludeDynamicObject = false;
            agent.UseReSearchChangedMyPosition = false;
            AstarProfiler.End();
        }

        protected virtual void LateUpdate()
        {
            AstarProfiler.Begin(false);

            // position holds the grid cell of the last learning, so this branch relearns on every
            // frame in which the agent has entered a new cell.
            if (useReSearchChangeMyPose && agent.GridMyPosition != position)
            {
                Learning();
            }
            else if (learnInterval > 0 && Time.time - lastLearnTime > learnInterval)
            {
                Learning();
            }

            AstarProfiler.End();
        }

        /// <summary>
        /// Overwrites the agent's freshly built grid with the learned one and enables early
        /// learning from then on.
        /// </summary>
        private void OnAgentBuildGrid(AstarGrid realAgentGrid)
        {
            buildGrid.CopyTo(realAgentGrid);
            isEndAgentFirstBuild = true;
        }

        [Button]
        public virtual void Learning()
        {
            AstarProfiler.Begin(false);
            if (agent.IncludeTag.IsExists())
            {
                // If the cached grid is the map's shared dynamic grid, it is dropped so
                // BuildDynamic allocates a separate grid instead of overwriting the shared one
                // with tag-filtered obstacles.
                if(agent.Map.DynamicGrid == selfDynamicGrid) selfDynamicGrid = null;
                agent.Map.BuildDynamic(ref selfDynamicGrid, agent.IncludeTag);
                if (selfDynamicGrid == null) return;
            }
            else
            {
                // Without include tags the map's shared grid is used; reading DynamicGrid rebuilds
                // it first.
                selfDynamicGrid = agent.Map.DynamicGrid;
            }

            if (buildGrid == null)
            {
                // Created once, sized from the first source grid, and kept across passes so
                // learned cells accumulate.
                buildGrid = new AstarGrid(selfDynamicGrid.Size);
            }

            closedCell.Clear();

            agent.Init();
            position = agent.GridMyPosition;
            lastLearnTime = Time.time;

            OnBeginLearning();

            // The delegate is cached so that each pass does not allocate a new one from the method
            // group.
            if (learningFunc == null)
                learningFunc = PassAndStore;

            selfDynamicGrid.ClearCalculation();

            if (useFirstSearchExtension && firstSearch)
            {
                firstSearch = false;
                // Example: learnDistance 10 and learnThrowCount 1 give a radius of 50, a 360 sweep
                // and 2 throws.
                SearchChainBuilder.LoopChain(position, Mathf.Max(learnDistance, 50), transform.eulerAngles.y, 360f, learningFunc, learnThrowCount + 1);
            }
            else
            {
                SearchChainBuilder.LoopChain(position, learnDistance, transform.eulerAngles.y, learnAngle, learningFunc, learnThrowCount);
            }

            OnEndLearning();

            // 학습후 경로탐색을 다시 시도.
            agent.ForceSearch();

            // Cleared again so the list does not hold cell references between passes.
            closedCell.Clear();

            AstarProfiler.End();
        }

        protected virtual void OnEndLearning()
        {
            // Skipped until OnAgentBuildGrid has run since the last enable.
            if (!isEndAgentFirstBuild) return;

            if (useEarlyLearn)
            {
                var srcGrid = selfDynamicGrid;
                var buildGrid = this.buildGrid;
                // Both grids are indexed in parallel by i, so they must have the same length and
                // cell order.
                for (int i = 0; i < srcGrid.Length; i++)
                {
                    var sourceCell = srcGrid.cells[i];
                    var buildCell = buildGrid.cells[i];

                    // Example: source price 30 with factor 0.1 gives 1 + 3 = 4, a block adds 10
                    // and blind adds 1, so 15; a source price of 5 gives 0.5, clamped to 1, so 2.
                    var price = 1;

                    if (sourceCell.Price > 1)
                        price += (int)Mathf.Clamp(sourceCell.Price * earlyLearnPriceFactor, 1, agent.AvailablePrice);
                    if(sourceCell.Block) 
                        price += earlyLearnBlockPrice;
                    if(sourceCell.Blind)
                        price += earlyLearnBlindPrice;

                    // Taking the max means early learning only raises prices and never lowers a
                    // cell already learned.
                    buildCell.Price = Mathf.Max(buildCell.Price, price);
                }

                // Links are replaced wholesale with the source grid's links each pass.
                buildGrid.ClearLink();
                if (srcGrid.links != null)
                {
                    for (int i = 0; i < srcGrid.links.Count; i++) { buildGrid.AddLink(srcGrid.links[i]); }
                }
            }
        }

        protected virtual void OnBeginLearning() { }

        /// <summary>
        /// Per-cell callback for LoopChain: points outside either grid return false; otherwise the
        /// cell and any valid link are stored once per pass, and the return value tells whether the
        /// cell can be seen through.
        /// </summary>
        bool PassAndStore(Vector2Int point, bool isParentFailed)
        {
            var dp = selfDynamicGrid.Get(point);
            if (dp == null) return false;

            var p = buildGrid.Get(point);
            if (p == null) return false;

            if (!closedCell.Contains(dp))
            {
                closedCell.Add(dp);
                OnStore(p, dp, isParentFailed);

                AstarCellLink link = selfDynamicGrid.FindLink(point);
                if (link.IsValid())
                {
                    buildGrid.AddLink(link);
                }
            }
            return agent.Algorithm.IsSeeThrough(p);
        }

        /// <summary>
        /// Merges the source cell into buildGrid, then copies its state, but a cell with a tag that
        /// contains none of the agent's include tags is forced to block and blind; example: tag
        /// "Enemy" with includes {"Door"} becomes blocked.
        /// </summary>
        protected virtual void OnStore(AstarCell p, AstarCell dp, bool isParentFailed)
        {
            dp.MergeTo(buildGrid, p);

            bool isTagged = false;

            if (p.Tag.IsExists())
            {
                isTagged = true;

                if (agent.IncludeTag != null)
                    for (int i = 0; i < agent.IncludeTag.Length; i++)
                    {
                        if (p.Tag.Contains(agent.IncludeTag[i]))
                        {
                            isTagged = false;
                            break;
                        }
                    }
            }

            p.Block = isTagged || dp.Block;
            p.Blind = isTagged || dp.Blind;
            p.Price = dp.Price;
            p.Tag = dp.Tag;
        }

        private float lastLearnTime;
        private AstarGrid selfDynamicGrid;
        private AstarGrid buildGrid;
        protected Vector2Int position;

        List<AstarCell> closedCell = new List<AstarCell>();

        bool firstSearch;
        bool isEndAgentFirstBuild;

        System.Func<Vector2Int, bool, bool> learningFunc;
    }
}
