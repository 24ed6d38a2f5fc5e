/*
 * Finds a path between two grid cells with A*, keeping the open and closed sets as plain lists and
 * the search state in fields on each cell, which AstarGrid.ClearCalculation resets before every
 * run. SearchProcess is an enumerator that yields once after setup and once per expanded cell.
 * Search drives it to the end in one call and reports whether workType became Success. On success
 * BuildPath fills Path, and a copy in OriginalPath, from start to goal; BuildSimplyPath can then
 * thin Path using the line searchers. IsPass and IsBlockTag decide which cells count as passable
 * in the start and goal checks and in path checks, and targetPrice tightens that rule while
 * thinning runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel.Astar
{
    public class AstarAlgorithm
    {
        public AstarAlgorithm() : this(new AstarGrid())
        {

        }

        private AstarCell[] sortList;

        internal GridLineSearch lineSearcher;
        internal GridLineSearchSeeThrough seeThroughSearcher;

        public AstarGrid Grid;
        public Vector2Int Start;
        public Vector2Int Goal;
        public AstarCell StartCell;
        public AstarCell GoalCell;
        /// <summary>
        /// Set to Init after setup, to Running after each expansion, and to Success or Failed when
        /// the search ends; Reset returns it to None.
        /// </summary>
        public WorkType workType { get; private set; }

        public AstarCell HeadingCell { get; internal set; }
        /// <summary>
        /// Subtracted from HeadingCell's price in GetCellPrice. With the default of 1, a cell of
        /// price 3 costs 2 to enter, so the search leans toward it.
        /// </summary>
        public float HeadingCellPower { get; internal set; } = 1;
        public readonly List<AstarCell> Path = new List<AstarCell>();
        public readonly List<AstarCell> OriginalPath = new List<AstarCell>();
        /// <summary>
        /// Positions of cells whose links may no longer end a search early; ResetUsedLink empties
        /// it.
        /// </summary>
        public readonly List<Vector2Int> UsedLink = new List<Vector2Int>();
        private bool closestStart;

        /// <summary>
        /// When set, a start cell that fails IsPass fails the search; the goal check below is on by
        /// default.
        /// </summary>
        public bool CheckStartPass = false;
        public bool CheckGoalPass = true;
        /// <summary>
        /// Cells priced at or above this are never expanded and fail IsPass; the default
        /// int.MaxValue only excludes cells priced exactly that.
        /// </summary>
        public int AvailablePrice = int.MaxValue;

        public bool useLogging = false;
        /// <summary>
        /// Passed to SearchProcess by Search: when a search fails, it reruns toward the closest
        /// cell it reached.
        /// </summary>
        public bool useClosePointOnFailed = true;

        public AstarAlgorithm(AstarGrid grid)
        {
            Grid = grid;
            lineSearcher = new GridLineSearch(grid, this);
            seeThroughSearcher = new GridLineSearchSeeThrough(grid, this);
        }

        public void Reset()
        {
            workType = WorkType.None;
        }

        public void ResetUsedLink()
        {
            UsedLink.Clear();
        }

        public bool Search(Vector2 start, Vector2 goal)
        {
            return Search(start.ToV2RoundInt(), goal.ToV2RoundInt());
        }

        public bool Search(Vector2Int start, Vector2Int goal)
        {
            Start = start;
            Goal = goal;
            return Search();
        }
        /// <summary>
        /// Runs the whole enumerator synchronously; the steps of a nested re-search are forwarded
        /// through it, so the result reflects the final run.
        /// </summary>
        public bool Search()
        {
            var process = SearchProcess(useClosePointOnFailed);
            while (process.MoveNext())
            {
            }
            return workType == WorkType.Success;
        }

        /// <summary>
        /// Substrings that let a tagged cell pass; when null, every tagged cell counts as blocked
        /// in IsBlockTag.
        /// </summary>
        public string[] includeTag;
        public enum WorkType
        {
            None,
            Init,
            Running,
            Success,
            Failed,
        }


        /// <summary>
        /// Yields null once after the start is opened and once per expanded cell, so a caller can
        /// spread the search over several frames; every early exit sets workType before yield
        /// break.
        /// </summary>
        public IEnumerator SearchProcess(bool useReSearch)
        {
            closestStart = false;
            if (Grid == null)
            {
                if (useLogging) Debug.LogError("Not set grid");
                workType = WorkType.Failed;
                yield break;
            }
            Vector2Int originStart = Start;
            StartCell = Grid.Get(Start);

            if (StartCell == null)
            {
                // The start lies off the grid, so the nearest grid cell is used instead, and
                // BuildPath later adds the raw Start position as an extra cell.
                closestStart = true;
                StartCell = Grid.Get(Grid.GetClosestIndex(Start));
                if (StartCell == null)
                {
                    if (useLogging) Debug.LogError("Not found start cell");
                    workType = WorkType.Failed;
                    yield break;
                }
            }
            if (CheckStartPass)
            {
                if(!IsPass(StartCell))
                {
                    if (useLogging) Debug.LogError("Can't pass startCell");
                    workType = WorkType.Failed;
                    yield break;
                }
            }

            GoalCell = Grid.Get(Goal);
            if (GoalCell == null)
            {
                if (useLogging) Debug.LogError("Not found goal cell");
                workType = WorkType.Failed;
                yield break;
            }

            if (CheckGoalPass)
            {
                if(!IsPass(GoalCell))
                {
                    if (useLogging) Debug.LogError("Can't pass goalCell");
                    workType = WorkType.Failed;
                    yield break;
                }
            }

            // Start and goal resolve to the same cell, so the path holds that cell twice and still
            // has two entries.
            if (GoalCell == StartCell)
            {
                Path.Clear();
                Path.Add(StartCell);
                Path.Add(GoalCell);
                OriginalPath.Clear();
                OriginalPath.AddRange(Path);
                workType = WorkType.Success;
                yield break;
            }

            // Resets the lists and every cell's search fields so that values from an earlier run
            // don't leak in.
            openList.Clear();
            closeList.Clear();
            Grid.ClearCalculation();
            Path.Clear();
            // The start's Cost stays 0 from ClearCalculation, so its Function equals the
            // straight-line distance to the goal.
            StartCell.Heuristic = CalcHeuristic(GoalCell, StartCell);
            StartCell.Function = CalcFunction(StartCell.Cost, StartCell.Heuristic);
            Open(StartCell);
            workType = WorkType.Init;
            yield return null;

            // Tracks the expanded cell with the smallest heuristic, the closest to the goal in a
            // straight line, for the fallback re-search.
            AstarCell min = null;
            while (openList.Count > 0)
            {
                AstarCell target = PopCheapCell();
                // tempCells and tempCellPrices are reused buffers; only the first count slots are
                // valid, and slots for off-grid neighbours hold null.
                int count = Grid.FindClosestCells(target, tempCells, tempCellPrices);
                for (int i = 0; i < count; i++)
                {
                    AstarCell current = tempCells[i];
                    // The goal ends the search as soon as it shows up as a neighbour, before its
                    // price or block state is looked at.
                    if (current == GoalCell)
                    {
                        GoalCell.parent = target;
                        BuildPath();
                        workType = WorkType.Success;
                        yield break;
                    }
                    // A neighbour joined to target by a link ends the search at once, unless
                    // target's position is in UsedLink. The linked cell becomes the goal's parent,
                    // so the path runs target, then the linked cell, then the goal.
                    if (Grid.IsLink(current, target) && !UsedLink.Contains(target.Position))
                    {
                        current.parent = target;
                        GoalCell.parent = current;
                        BuildPath();
                        workType = WorkType.Success;
                        yield break;
                    }

                    // Skips off-grid slots, blocked, blind and already closed cells, and cells
                    // priced at or above AvailablePrice.
                    if (current == null) continue;
                    if (current.Block) continue;
                    if (current.Blind) continue;
                    if (current.IsClosed) continue;
                    if (current.Price >= AvailablePrice) continue;

                    // Cost is the step cost plus target's cost plus the cell's price: a diagonal
                    // step (1.41421356) from a target with Cost 2 into a cell of price 3 gives
                    // 6.41421356.
                    float tryCost = tempCellPrices[i] + target.Cost + GetCellPrice(current);
                    float tryHeuristic = CalcHeuristic(GoalCell, current);
                    float tryFunction = CalcFunction(tryCost, tryHeuristic);

                    // An open cell keeps its values only when its Function is strictly lower; on a
                    // tie or a better try it is overwritten and given target as its parent.
                    if ((current.IsOpened || current.IsClosed) && current.Function < tryFunction)
                    {
                        continue;
                    }

                    current.Cost = tryCost;
                    current.Heuristic = tryHeuristic;
                    current.Function = tryFunction;
                    current.parent = target;
                    Open(current);
                }
                // Closed only after its neighbours are handled, so later expansions skip it.
                Close(target);

                if (min == null || target.Heuristic < min.Heuristic)
                {
                    min = target;
                }

                workType = WorkType.Running;
                yield return null;
            }
            // The open list ran dry without reaching the goal. If re-search is allowed and the
            // closest cell is neither the start (its parent is set) nor the goal, Goal is
            // overwritten with that cell's position and one more search runs with re-search off,
            // so a success here is a path to that cell.
            if (useReSearch && min != null && min.parent != null && GoalCell != min)
            {
                Goal = min.Position;
                var handler = SearchProcess(false);
                while (handler.MoveNext()) { yield return handler.Current; }
            }
            else
            {
                workType = WorkType.Failed;
            }
        }
        /// <summary>
        /// Only HeadingCell gets the discount; the result can drop below zero when HeadingCellPower
        /// exceeds its price.
        /// </summary>
        float GetCellPrice(AstarCell cell)
        {
            float price = cell.Price;
            if (HeadingCell == cell) price -= HeadingCellPower;
            return price;
        }

        private List<AstarCell> openList = new List<AstarCell>();
        private List<AstarCell> closeList = new List<AstarCell>();
        /// <summary>
        /// Neighbour buffers for FindClosestCells; with 64 slots a cell offers at most 63
        /// neighbours, because the grid stops adding links once count + 1 reaches the buffer
        /// length.
        /// </summary>
        private AstarCell[] tempCells = new AstarCell[64];
        private float[] tempCellPrices = new float[64];

        void Close(AstarCell cell)
        {
            if (!cell.IsClosed)
            {
                cell.IsClosed = true;
                closeList.Add(cell);
            }
        }
        void Open(AstarCell cell)
        {
            if (!cell.IsOpened)
            {
                cell.IsOpened = true;
                openList.Add(cell);
            }
        }
        /// <summary>
        /// Scans the list from the end with a strict comparison, so among equal Function values the
        /// cell added last wins; IsOpened is cleared because the cell leaves the open list.
        /// </summary>
        AstarCell PopCheapCell()
        {
            float minValue = float.PositiveInfinity;
            int index = -1;
            for (int i = openList.Count - 1; i >= 0; i--)
            {
                var cell = openList[i];
                if (cell.Function < minValue)
                {
                    index = i;
                    minValue = cell.Function;
                }
            }
            var result = openList[index];
            result.IsOpened = false;
            openList.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Walks parent links from the goal and stops at a cell already in Path, so a parent cycle
        /// can't loop forever; the list is then reversed to run from start to goal.
        /// </summary>
        void BuildPath()
        {
            var pivot = GoalCell;
            do
            {
                if (Path.Contains(pivot))
                {
                    break;
                }
                Path.Add(pivot);
                pivot = pivot.parent;
            }
            while (pivot != null);

            // Added before the reverse, so the off-grid Start ends up as the first entry.
            if (closestStart) Path.Add(new AstarCell(Start));

            Path.Reverse();
            OriginalPath.Clear();
            OriginalPath.AddRange(Path);
        }

        int targetPrice = -1;

        /// <summary>
        /// Thins Path, as left by a successful search, in two passes. The first pass drops a cell
        /// when the current anchor and the next cell share price and tag and either the direction
        /// is unchanged or IsThroughPath connects them; once a drop relies on the line check with a
        /// changed direction, later drops in that run need the line check too. For
        /// (0,0),(1,0),(2,0),(2,1) the direction is 3, so (1,0) goes, and (2,0) stays unless the
        /// anchor reaches (2,1).
        /// </summary>
        public void BuildSimplyPath()
        {
            int index = 0;
            // Skips the raw off-grid Start that BuildPath added.
            if (closestStart) index++;

            // With fewer than two cells from this point on, the path is left untouched.
            if (Path.Count < index + 2) return;
            var heading = Path[index];
            bool beforeForce = false;
            int origDir = GetDirection(Path[index+0], Path[index+1]);
            index++;
            while (index < Path.Count-1)
            {
                var dir = GetDirection(Path[index + 0], Path[index + 1]);
                // While thinning, IsPass caps the price at the anchor's price instead of using
                // AvailablePrice; it is reset to -1 when done.
                targetPrice = heading.Price;
                if (heading.Price == Path[index + 1].Price &&
                    heading.Tag == Path[index + 1].Tag &&
                    ((!beforeForce && dir == origDir) || IsThroughPath(heading, Path[index + 1])))
                {
                    if (!beforeForce && dir != origDir) beforeForce = true;
                    Path.RemoveAt(index--);
                }
                else
                {
                    beforeForce = false;
                    heading = Path[index];
                    origDir = dir;
                }
                
                index++;
            }
            // The second pass removes a right-angle corner (a vertical step then a horizontal one,
            // or the reverse) when the cells around it share its tag and IsThroughPath joins them:
            // (0,0),(0,1),(1,1) gives directions 1 then 3, so (0,1) can go.
            for(int i = 1; i < Path.Count - 1; i++)
            {
                if (Path[i - 1].Tag != Path[i].Tag || Path[i + 1].Tag != Path[i].Tag || !IsThroughPath(Path[i - 1], Path[i + 1])) continue;
                int dirA = GetDirection(Path[i - 1], Path[i]);
                int dirB = GetDirection(Path[i], Path[i + 1]);
                if (dirA == 0 || dirA == 1)
                {
                    if (dirB == 2 || dirB == 3)
                    {
                        Path.RemoveAt(i--);
                    }
                }
                else if(dirA == 2 || dirA == 3)
                {
                    if (dirB == 0 || dirB == 1)
                    {
                        Path.RemoveAt(i--);
                    }
                }
            }
            targetPrice = -1;
        }
        public bool IsThroughPath(Vector2Int from, Vector2Int to)
        {
            return lineSearcher.Search(from, to);
        }
        public bool IsThroughPath(AstarCell a, AstarCell b)
        {
            return IsThroughPath(a.Position, b.Position);
        }
        public bool IsSeeThroughPath(Vector2Int from, Vector2Int to)
        {
            return seeThroughSearcher.Search(from, to);
        }
        public bool IsSeeThroughPath(AstarCell a, AstarCell b)
        {
            return IsSeeThroughPath(a.Position, b.Position);
        }
        public bool IsAvailablePath()
        {
            for (int i = 0; i < OriginalPath.Count; i++)
            {
                if (!IsPass(OriginalPath[i]))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Null, tag-blocked and Block cells fail. The price limit is AvailablePrice (exclusive)
        /// normally and targetPrice (inclusive) while BuildSimplyPath runs.
        /// </summary>
        public bool IsPass(AstarCell cell)
        {
            if (cell == null) return false;
            if(IsBlockTag(cell))return false;
            if (targetPrice < 0)
            {
                return !cell.Block && cell.Price < AvailablePrice;
            }
            return !cell.Block && cell.Price <= targetPrice;
        }
        public bool IsSeeThrough(AstarCell cell)
        {
            if (cell == null) return false;
            if (IsBlockTag(cell)) return false;
            return cell != null && !cell.Blind;
        }
        /// <summary>
        /// A cell whose Tag passes IsExists is blocked unless the tag contains one of includeTag as
        /// a substring; cells without a tag are never blocked here.
        /// </summary>
        private bool IsBlockTag(AstarCell cell)
        {
            if (cell.Tag.IsExists())
            {
                bool isIncluded = false;
                if (includeTag != null)
                    for (int i = 0; i < includeTag.Length; i++)
                    {
                        isIncluded |= cell.Tag.Contains(includeTag[i]);
                    }
                if (!isIncluded) return true;
            }
            return false;
        }

        private float CalcFunction(float cost, float heuristic) => cost + heuristic;

        /// <summary>
        /// Straight-line distance: positions differing by (3,4) give 5.
        /// </summary>
        private float CalcHeuristic(AstarCell a, AstarCell b)
        {
            Vector2Int heading = a.Position - b.Position;
            return Mathf.Sqrt(heading.x * heading.x + heading.y * heading.y);
        }
        /// <summary>
        /// Codes match the neighbour slots of FindClosestCells: 0 (0,-1), 1 (0,+1), 2 (-1,0), 3
        /// (+1,0), 4 (-1,-1), 5 (+1,-1), 6 (-1,+1), 7 otherwise. Offsets aren't checked for length,
        /// so (0,5) gives 1.
        /// </summary>
        static internal int GetDirection(AstarCell a, AstarCell b)
        {
            Vector2Int tmp = b.Position - a.Position;
            if (tmp.x == 0)
            {
                if (tmp.y == -1) return 0;
                else return 1;
            }
            if (tmp.y == 0)
            {
                if (tmp.x == -1) return 2;
                else return 3;
            }
            if (tmp.x == -1)
            {
                if (tmp.y == -1) return 4;
                else return 6;
            }
            if (tmp.y == -1) return 5;
            return 7;
        }

    }
}
