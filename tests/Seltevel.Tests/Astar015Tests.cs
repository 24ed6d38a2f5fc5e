/*
 * Tests the AlvoVel.Astar pathfinding in two layers: AstarGrid and AstarAlgorithm searches, line
 * checks and SearchChainBuilder floods run directly with no scene, then AstarMap, its obstacles,
 * agents, learning personalities and the character walker run through EngineHost frames. Map
 * builds each scene map inactive, sets its size, unit and static-objects root by field name, adds
 * a box collider per wall under that root and only then activates it. Agent adds one wall scene
 * shared by several tests. A grid cell (x, y) lies along world x and z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoVel.Astar;
using UnityEngine;
using Xunit;

namespace Seltevel.Tests
{
    /// <summary>015_Astar: the grid search, line checks and view flood, then the map, obstacles, agents and walker in the frame loop.</summary>
    [Collection("Engine")]
    public class Astar015Tests : SceneTest
    {
        /// <summary>A map of size×size cells of the unit, with walls (centre, size) of height 1 under its static objects, as a scene holds it.</summary>
        AstarMap Map(int size, float unit, params (Vector3 center, Vector3 size)[] walls)
        {
            // The map object stays inactive until its size, unitFactor and staticObjects are set,
            // and is activated last.
            var go = Make("map", active: false);
            var map = go.AddComponent<AstarMap>();
            Set(map, "size", V(size, size));
            Set(map, "unitFactor", unit);
            var statics = Make("walls", go.transform);
            foreach (var (center, extent) in walls)
                Make("wall", statics.transform, at: center + Vector3.up * 0.5f).AddComponent<BoxCollider>().size = extent + Vector3.up;
            Set(map, "staticObjects", new List<GameObject> { statics });
            go.SetActive(true);
            return map;
        }

        static Vector2Int V(int x, int y) => new Vector2Int(x, y);
        static Vector2Int[] Cells(AstarAlgorithm a) => a.Path.Select(c => c.Position).ToArray();

        // ---- grid search, line checks, view flood ----------------------------------------------------------

        [Fact]
        public void Search_GoesAroundBlockedAndPricedCells_StepByStep_AndFallsBackToTheNearestReachableCell()
        {
            var grid = new AstarGrid(5, 5);
            // Column x = 2 is blocked for y 0 to 3, so (2, 4) is the only gap and a path from (0,
            // 0) to (4, 0) must pass through it.
            for (int y = 0; y < 4; y++) grid.Get(2, y).Block = true;
            var a = new AstarAlgorithm(grid);
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            var path = Cells(a);
            Assert.Equal(V(0, 0), path[0]);
            Assert.Equal(V(4, 0), path.Last());
            Assert.Contains(V(2, 4), path);
            // Without diagonal moves each step changes one coordinate by one, so every squared
            // step length is 1.
            Assert.All(path.Zip(path.Skip(1), (p, q) => (q - p).sqrMagnitude), d => Assert.Equal(1, d));

            // useDiagonalBlock lets the path step diagonally (squared length 2), which gives fewer
            // cells than the path above.
            grid.useDiagonalBlock = true;
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            Assert.True(a.Path.Count < path.Length);
            Assert.Contains(Cells(a).Zip(Cells(a).Skip(1), (p, q) => (q - p).sqrMagnitude), d => d == 2);

            grid.Get(2, 4).Price = 50;
            // With the gap priced 50 and AvailablePrice 50 the search refuses the gap, so the goal
            // is unreachable and, without the fallback, Search returns false.
            a.AvailablePrice = 50;
            a.useClosePointOnFailed = false;
            Assert.False(a.Search(V(0, 0), V(4, 0)));
            a.useClosePointOnFailed = true;
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            // With the fallback the search succeeds towards the reachable cell nearest the goal:
            // only x 0 and 1 are reachable, and (1, 0) lies 3 cells from (4, 0), so Goal itself is
            // rewritten to it.
            Assert.Equal(V(1, 0), a.Goal);
            Assert.Equal(V(1, 0), a.Path.Last().Position);

            var open = new AstarGrid(5, 3);
            open.Get(2, 1).Price = 5;
            var b = new AstarAlgorithm(open) { Start = V(0, 1), Goal = V(4, 1) };
            // SearchProcess yields the search step by step; the first MoveNext leaves it at Init,
            // and running the enumerator to its end leaves workType at Success.
            var steps = b.SearchProcess(false);
            Assert.True(steps.MoveNext());
            Assert.Equal(AstarAlgorithm.WorkType.Init, b.workType);
            int count = 1;
            while (steps.MoveNext()) count++;
            Assert.True(count > 2);
            Assert.Equal(AstarAlgorithm.WorkType.Success, b.workType);
            // The path keeps off the priced centre cell (2, 1) of this open 5×3 grid.
            Assert.DoesNotContain(V(2, 1), Cells(b));
        }

        [Fact]
        public void Search_TakesALinkAcrossAWall_AndShrinksThePathToCornersThatDoNotCutWalls()
        {
            var grid = new AstarGrid(5, 5);
            for (int y = 0; y < 5; y++) grid.Get(2, y).Block = true;
            var a = new AstarAlgorithm(grid);
            // The whole column is blocked, so the search either fails or, with the close-point
            // fallback, ends at a different goal; the combined check accepts both.
            Assert.False(a.Search(V(0, 0), V(4, 0)) && a.Goal == V(4, 0));
            // A link of cost 1 between (1, 0) and (3, 0) crosses the wall, and the path takes it
            // as a single step.
            grid.AddLink(grid.Get(1, 0), grid.Get(3, 0), 1f);
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            Assert.Equal(new[] { V(0, 0), V(1, 0), V(3, 0), V(4, 0) }, Cells(a));

            var block = new AstarGrid(6, 6);
            // Only row y = 0 and column x = 0 stay open, an L-shaped corridor.
            foreach (var cell in block.cells) cell.Block = cell.Position.x >= 1 && cell.Position.y >= 1;
            var l = new AstarAlgorithm(block);
            Assert.True(l.Search(V(0, 5), V(5, 0)));
            l.BuildSimplyPath();
            // BuildSimplyPath keeps only the corners whose straight lines stay open, while
            // OriginalPath keeps all 11 cells: (0, 5) down to (0, 0) is six, then (1, 0) to (5, 0)
            // five more.
            Assert.Equal(new[] { V(0, 5), V(0, 0), V(5, 0) }, Cells(l));
            Assert.Equal(11, l.OriginalPath.Count);
        }

        [Fact]
        public void Grid_ReshapesWhenOnlyItsSidesChange_AndCopiesOrMergesIntoTheDestinationKeepingTheSource()
        {
            var grid = new AstarGrid(10, 20);
            // Generate with the sides swapped keeps the 200 cells but reshapes them: index 199 now
            // lies at (19, 9), since 9 × 20 + 19 = 199.
            grid.Generate(V(20, 10));
            Assert.Equal(V(20, 10), grid.Size);
            Assert.Equal(V(19, 9), grid.Get(199).Position);

            var src = new AstarGrid(3, 3);
            src.Get(1, 2).Block = true;
            src.Get(2, 1).Price = 7;
            src.AddLink(src.Get(0, 0), src.Get(2, 2), 1f);
            foreach (var dst in new[] { new AstarGrid(2, 2), new AstarGrid(1, 1) })
            {
                // CopyTo is tried on a 2×2 destination and MergeTo on a 1×1 one; both grow the
                // destination to 3×3 and carry the block, the price and the link, and the source
                // is left as it was.
                if (dst.Size.x == 2) src.CopyTo(dst); else src.MergeTo(dst);
                Assert.Equal(V(3, 3), dst.Size);
                Assert.True(dst.Get(1, 2).Block);
                Assert.Equal(7, dst.Get(2, 1).Price);
                Assert.True(dst.IsLink(dst.Get(0, 0), dst.Get(2, 2)));
            }
            Assert.True(src.Get(1, 2).Block);
            Assert.Equal(V(3, 3), src.Size);
        }

        [Fact]
        public void LineChecks_WalkAndSeeStraightLines_BlockedByWallsBlindCellsAndForeignTags()
        {
            var grid = new AstarGrid(5, 5);
            // One blocked, one blind and one tagged cell, each on a different row, for the
            // straight-line checks below.
            grid.Get(2, 2).Block = true;
            grid.Get(2, 0).Blind = true;
            grid.Get(2, 4).Tag = "door";
            var a = new AstarAlgorithm(grid);
            Assert.True(a.IsThroughPath(V(0, 1), V(4, 1)));
            // Both diagonals (0, 0)–(4, 4) and (0, 1)–(4, 3) pass the blocked (2, 2), as does row
            // 2; a line that starts or ends on the blocked cell fails as well.
            Assert.False(a.IsThroughPath(V(0, 0), V(4, 4)));
            Assert.False(a.IsThroughPath(V(0, 1), V(4, 3)));
            Assert.False(a.IsThroughPath(V(0, 2), V(4, 2)));
            Assert.False(a.IsThroughPath(V(1, 2), V(2, 2)));
            Assert.False(a.IsThroughPath(V(2, 2), V(2, 1)));
            // The blind cell (2, 0) can be walked through but not seen through, so IsThroughPath
            // passes where IsSeeThroughPath fails.
            Assert.True(a.IsThroughPath(V(0, 0), V(4, 0)));
            Assert.False(a.IsSeeThroughPath(V(0, 0), V(4, 0)));
            Assert.True(a.IsSeeThroughPath(V(0, 2), V(1, 2)));
            // The tagged cell stops the line until includeTag lists its tag.
            Assert.False(a.IsThroughPath(V(0, 4), V(4, 4)));
            a.includeTag = new[] { "door" };
            Assert.True(a.IsThroughPath(V(0, 4), V(4, 4)));

            var line = new DelegateLineSearch();
            // Returning false from onBeginPass for (2, 0) vetoes that cell, so the line from (0,
            // 0) to (4, 0) fails with no grid at all.
            line.onBeginPass += p => p != V(2, 0);
            Assert.False(line.Search(V(0, 0), V(4, 0)));
        }

        [Fact]
        public void ViewFlood_VisitsTheConeOutward_StopsBehindWalls_AndLooksThrowCountCellsPast()
        {
            var seen = new List<(Vector2Int cell, bool failed)>();
            // The look callback records each cell and whether it was reached past a failure, and
            // fails only at (5, 7).
            Func<Vector2Int, bool, bool> look = (cell, failed) => { seen.Add((cell, failed)); return cell != V(5, 7); };

            // The angles 0 and 90 give the cone checked next: every visited cell lies above y = 5
            // within 45° of straight up, e.g. (7, 7) qualifies since |7 − 5| ≤ 7 − 5.
            SearchChainBuilder.LoopChain(V(5, 5), 3, 0f, 90f, look);
            Assert.NotEmpty(seen);
            Assert.All(seen, s => Assert.True(s.cell.y > 5 && Math.Abs(s.cell.x - 5) <= s.cell.y - 5, s.cell.ToString()));
            // (5, 8) sits straight behind the failing (5, 7) and is not visited.
            Assert.DoesNotContain(seen, s => s.cell == V(5, 8));

            seen.Clear();
            // The extra argument of 1 lets the flood go one cell past a failure, so (5, 8) is now
            // visited and reported with failed true.
            SearchChainBuilder.LoopChain(V(5, 5), 3, 0f, 90f, look, 1);
            Assert.Contains((V(5, 8), true), seen);

            foreach (int radius in new[] { 2, 4 })
            {
                seen.Clear();
                SearchChainBuilder.LoopChain(V(0, 0), radius, 0f, 360f, (cell, failed) => { seen.Add((cell, failed)); return true; });
                var disc = from x in Enumerable.Range(-radius, 2 * radius + 1) from y in Enumerable.Range(-radius, 2 * radius + 1)
                           where x * x + y * y <= radius * radius && (x, y) != (0, 0) select V(x, y);
                // A full 360° flood visits exactly the integer disc without its centre; for radius
                // 2 that is the 12 cells with x² + y² ≤ 4 other than (0, 0).
                Assert.Equal(disc.OrderBy(v => (v.x, v.y)), seen.Select(s => s.cell).Distinct().OrderBy(v => (v.x, v.y)));
            }
        }
    
        // ---- the map, obstacles and agents in the frame loop -----------------------------------------------

        [Fact]
        public void Map_ConvertsWorldAndGrid_BakesStaticWallsFromColliders_AndRebuildsTheDynamicGridFromObstacles()
        {
            // With a unit of 0.5, world (2.1, 3, 0.9) divides to (4.2, 1.8) and rounds to cell (4,
            // 2), the height being ignored; cell (4, 2) maps back to (2, 0, 1).
            var map = Map(10, 0.5f, (new Vector3(2f, 0f, 1f), new Vector3(0.5f, 0f, 2.5f)));
            Assert.Equal(V(4, 2), map.WorldToGridPosition(new Vector3(2.1f, 3f, 0.9f)));
            Near(new Vector3(2f, 0f, 1f), map.GridToWorldPosition(V(4, 2)));
            var wall = Enumerable.Range(0, 10).SelectMany(x => Enumerable.Range(0, 10), (x, y) => V(x, y)).Where(c => map.StaticGrid.Get(c).Block).ToArray();
            // The wall spans x 1.75 to 2.25 and z −0.25 to 2.25, which is 3.5 to 4.5 and −0.5 to
            // 4.5 in cells, so it bakes into cells (4, 0) to (4, 4).
            Assert.Equal(new[] { V(4, 0), V(4, 1), V(4, 2), V(4, 3), V(4, 4) }, wall);
            // Baked static wall cells also get a price of 20 and are blind.
            Assert.Equal(20, map.StaticGrid.Get(4, 2).Price);
            Assert.True(map.StaticGrid.Get(4, 2).Blind);
            // From the blocked (4, 0) the free position reported is (3, 1).
            Assert.True(map.FindAvailablePosition(V(4, 0), out var free) && free == V(3, 1));

            map.transform.position = new Vector3(10f, 0f, 0f);
            map.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            EngineHost.Frame();
            // After a frame the map's transform is applied: cell (2, 1) is local (1, 0, 0.5), the
            // 90° turn about y takes it to (0.5, 0, −1), and the offset adds 10 to x.
            Near(new Vector3(10.5f, 0f, -1f), map.GridToWorldPosition(V(2, 1)));
            Assert.Equal(V(2, 1), map.WorldToGridPosition(new Vector3(10.5f, 0f, -1f)));
            map.transform.position = Vector3.zero;
            map.transform.rotation = Quaternion.identity;

            var mark = Make("mark", map.transform, active: false, at: new Vector3(1f, 0f, 3f));
            var point = mark.AddComponent<AstarObstaclePoint>();
            point.Price = 30;
            mark.SetActive(true);
            EngineHost.Frame();
            // The point at (1, 0, 3) stamps its price on cell (2, 6) of the dynamic grid, which
            // still holds the baked wall at (4, 1).
            Assert.Equal(30, map.DynamicGrid.Get(2, 6).Price);
            Assert.True(map.DynamicGrid.Get(4, 1).Block);
            mark.transform.position = new Vector3(3f, 0f, 3f);
            EngineHost.Frame();
            // After the point moves and a frame runs, its old cell is cleared and the new one, (6,
            // 6), carries the price.
            Assert.Equal(0, map.DynamicGrid.Get(2, 6).Price);
            Assert.Equal(30, map.DynamicGrid.Get(6, 6).Price);
            Assert.Same(map.Obstacles.Single(), map.FindObstacle(V(6, 6)));
        }
    
        [Fact]
        public void Obstacles_PointBoxSphereAndLinkStampTheirCells_AndFollowTheirObjects()
        {
            var map = Map(12, 1f);
            // Each obstacle is configured while its object is inactive and then activated, so its
            // settings are in place when it is enabled.
            T Add<T>(Vector3 at, Action<T> setup) where T : AstarObstacle
            {
                var go = Make(typeof(T).Name, map.transform, active: false, at: at);
                var obstacle = go.AddComponent<T>();
                setup(obstacle);
                go.SetActive(true);
                return obstacle;
            }
            Add<AstarObstaclePoint>(new Vector3(1f, 0f, 1f), o => o.Price = 40);
            var box = Add<AstarObstacleBox>(new Vector3(6f, 0f, 6f), o => { o.Block = true; o.Price = 10; o.extents = new Vector2(1.5f, 1.5f); o.extPush = 0f; o.warnPush = 1f; });
            Add<AstarObstacleSphere>(new Vector3(2f, 0f, 8f), o => { o.Block = true; o.radius = 1.2f; o.extPush = 0f; o.warnPush = 0.5f; });
            var ends = new[] { Make("a", map.transform, at: new Vector3(10f, 0f, 1f)), Make("b", map.transform, at: new Vector3(10f, 0f, 9f)) };
            Add<AstarObstacleLink>(Vector3.zero, o => { o.points = ends; o.Price = 3; });
            EngineHost.Frame();

            var grid = map.DynamicGrid;
            Vector2Int[] Where(Func<AstarCell, bool> test) => grid.cells.Where(test).Select(c => c.Position).OrderBy(v => (v.x, v.y)).ToArray();
            var square = from x in Enumerable.Range(5, 3) from y in Enumerable.Range(5, 3) select V(x, y);
            var plus = new[] { V(1, 8), V(2, 7), V(2, 8), V(2, 9), V(3, 8) };
            // The box's extents 1.5 around (6, 6) cover cells 5 to 7 both ways; the sphere's
            // radius 1.2 around (2, 8) takes the cells at distance 1 but not the diagonals at
            // about 1.41, a plus shape.
            Assert.Equal(square.Concat(plus).OrderBy(v => (v.x, v.y)), Where(c => c.Block));
            // The box and sphere only block; the point prices its own cell and the link prices
            // both its ends with 3, besides linking them.
            Assert.Equal(new[] { V(1, 1), V(10, 1), V(10, 9) }, Where(c => c.Price != 0 && !c.Block));
            Assert.Equal(40, grid.Get(1, 1).Price);
            Assert.Equal(3, grid.Get(10, 9).Price);
            Assert.True(grid.IsLink(grid.Get(10, 1), grid.Get(10, 9)));
            // (4, 6) lies outside the blocked square but within the box's warnPush of 1 (x 3.5 to
            // 8.5), so the box is found there without blocking it.
            Assert.IsType<AstarObstacleBox>(map.FindObstacles(V(4, 6)).Single().gameObject.GetComponent<AstarObstacle>());

            box.transform.position = new Vector3(6f, 0f, 3f);
            box.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
            EngineHost.Frame();
            Assert.False(map.DynamicGrid.Get(6, 6).Block);
            // Turned 45°, the box's corners point along the axes about 2.12 from its new centre
            // (6, 3), so (6, 1) two cells away is blocked while (4, 1), offset (−2, −2), is not.
            Assert.True(map.DynamicGrid.Get(6, 3).Block && map.DynamicGrid.Get(6, 1).Block && !map.DynamicGrid.Get(4, 1).Block);
            box.enabled = false;
            // Four obstacles were added; disabling the box drops it from Obstacles at once, before
            // any frame runs.
            Assert.Equal(3, map.Obstacles.Count);
        }
    
        [Fact]
        public void Map_MergesItsStaticWalls_WithNoObstacleRegistered_AndFromWallsGivenOnlyAsColliders()
        {
            var agent = Agent(false, out var map);
            // The agent includes only dynamic objects, yet its path still goes round the static
            // wall, since the map merges its static walls into the dynamic grid.
            agent.AutoIncludeDynamicObject = true;
            agent.StartSearch(new Vector3(8f, 0f, 1f), true);
            Assert.True(EngineHost.RunUntil(() => agent.IsSuccess, 300));
            Assert.Contains(agent.Path, p => p.z >= 8f);

            var bare = Map(10, 1f);
            // Deactivated so the new field values are read when it is activated again.
            bare.gameObject.SetActive(false);
            var wall = Make("wall", bare.transform, at: new Vector3(5f, 0.5f, 3.5f)).AddComponent<BoxCollider>();
            wall.size = new Vector3(1f, 1f, 8f);
            Set(bare, "staticColliders", new List<Collider> { wall });
            Set(bare, "staticObjects", new List<GameObject>());
            bare.gameObject.SetActive(true);
            // The wall is given only as a collider in staticColliders, with no static objects, and
            // still blocks (5, 3) in both grids.
            Assert.True(bare.StaticGrid.Get(5, 3).Block);
            Assert.True(bare.DynamicGrid.Get(5, 3).Block);
        }

        [Fact]
        public void LinkObstacle_SwitchedOff_LeavesNoLinkOnTheNextObstacleTakenFromThePool()
        {
            var map = Map(12, 1f);
            Make("mark", map.transform, at: new Vector3(1f, 0f, 1f)).AddComponent<AstarObstaclePoint>().Price = 40;
            var go = Make("link", map.transform, active: false);
            var link = go.AddComponent<AstarObstacleLink>();
            link.points = new[] { Make("a", map.transform, at: new Vector3(10f, 0f, 1f)), Make("b", map.transform, at: new Vector3(10f, 0f, 9f)) };
            link.Price = 3;
            go.SetActive(true);
            EngineHost.Frame();
            Assert.True(map.DynamicGrid.IsLink(map.DynamicGrid.Get(10, 1), map.DynamicGrid.Get(10, 9)));

            // The link is switched off before the box is added; after the next frame the dynamic
            // grid holds only the point at (1, 1) and the one-cell box at (3, 3), with no links.
            link.enabled = false;
            var box = Make("box", map.transform, active: false, at: new Vector3(3f, 0f, 3f)).AddComponent<AstarObstacleBox>();
            box.Block = true; box.extents = new Vector2(0.5f, 0.5f); box.extPush = 0f; box.warnPush = 0f;
            box.gameObject.SetActive(true);
            EngineHost.Frame();
            var grid = map.DynamicGrid;
            Assert.Equal(new[] { V(1, 1), V(3, 3) }, grid.cells.Where(c => c.Block || c.Price != 0).Select(c => c.Position));
            // links may be null when no link is present, so null is read as empty.
            Assert.Empty(grid.links ?? new List<AstarCellLink>());
        }

        [Fact]
        public void Agent_ToAWalledInTarget_StopsAtTheNearestReachableCell_AndDoesNotSearchAgainEveryFrame()
        {
            // Four walls fence in cells x 6 to 8, z 6 to 8, so the target (7, 7) is open but
            // unreachable from (1, 1).
            var map = Map(10, 1f, (new Vector3(7f, 0f, 5f), new Vector3(5f, 0f, 1f)), (new Vector3(7f, 0f, 9f), new Vector3(5f, 0f, 1f)),
                (new Vector3(5f, 0f, 7f), new Vector3(1f, 0f, 5f)), (new Vector3(9f, 0f, 7f), new Vector3(1f, 0f, 5f)));
            var go = Make("agent", map.transform, active: false, at: new Vector3(1f, 0f, 1f));
            var agent = go.AddComponent<AstarAgent>();
            agent.AutoIncludeStaticObject = true;
            Set(agent, "useMultiThread", false);
            Set(agent, "intervalReSearch", 0f);
            go.SetActive(true);
            agent.StartSearch(new Vector3(7f, 0f, 7f), true);
            Assert.True(EngineHost.RunUntil(() => agent.IsSuccess, 300));
            // The agent succeeds on a goal moved to a free cell other than (7, 7), and its world
            // path ends at that cell's centre.
            Assert.True(map.StaticGrid.Get(agent.Algorithm.Goal).Block == false && agent.Algorithm.Goal != V(7, 7));
            Near(map.GridToWorldPosition(agent.Algorithm.Goal), agent.Path.Last());
            int version = agent.PathVersion;
            EngineHost.Frames(60);
            // Even with a re-search interval of 0, PathVersion stays the same over 60 frames, so
            // the agent does not search again every frame.
            Assert.Equal(version, agent.PathVersion);
        }

        /// <summary>A 10×10 map of 1 m cells with a wall at x = 5 from z = 0 to 7, and an agent at (1, 0, 1) that sees its static walls.</summary>
        AstarAgent Agent(bool worker, out AstarMap map)
        {
            // The wall spans x 4.5 to 5.5 and z −0.5 to 7.5, so column 5 is blocked for z 0 to 7
            // and the way round is through z 8 or 9.
            map = Map(10, 1f, (new Vector3(5f, 0f, 3.5f), new Vector3(1f, 0f, 8f)));
            var go = Make("agent", map.transform, active: false, at: new Vector3(1f, 0f, 1f));
            var agent = go.AddComponent<AstarAgent>();
            agent.AutoIncludeStaticObject = true;
            Set(agent, "useMultiThread", worker);
            go.SetActive(true);
            return agent;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Agent_FindsAPathAroundTheWall_AndSearchesAgainWhenTheTargetMoves(bool worker)
        {
            System.Threading.ThreadPool.SetMinThreads(8, 8); // a free pool thread for the search worker, as a player has
            var agent = Agent(worker, out var map);
            int successes = 0;
            agent.onSuccess.AddListener(_ => successes++);
            agent.StartSearch(new Vector3(8f, 0f, 1f), true);
            // On the worker thread each poll sleeps 1 ms to let the worker run.
            Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(worker ? 1 : 0); return agent.IsSuccess; }, 300));
            Near(new Vector3(1f, 0f, 1f), agent.Path[0]);
            Near(new Vector3(8f, 0f, 1f), agent.Path.Last());
            Assert.Contains(agent.Path, p => p.z >= 8f);
            Assert.All(agent.PathCell, c => Assert.False(c.Block));
            Assert.True(successes > 0);

            int version = agent.PathVersion;
            agent.StartSearch(new Vector3(1f, 0f, 8f), true);
            Assert.True(EngineHost.RunUntil(() => { System.Threading.Thread.Sleep(worker ? 1 : 0); return agent.PathVersion > version && (agent.Path.Last() - new Vector3(1f, 0f, 8f)).magnitude < 0.01f; }, 300));
            // The new target (1, 0, 8) is straight up the open column x = 1, so the path is just
            // its two ends.
            Assert.Equal(2, agent.Path.Count);
            Assert.True(agent.IsPass(new Vector3(1f, 0f, 8f), false));
            // IsPass answers for the current path: the new target passes, the old one does not.
            Assert.False(agent.IsPass(new Vector3(8f, 0f, 1f), false));
        }
    
        [Fact]
        public void Agent_WhoseWorkerTimesOut_FailsOnlyOnceTheWorkerHasStopped()
        {
            var agent = Agent(true, out _);
            // A timeout of 0 makes the worker run out at once; the first failure records the work
            // type it saw.
            Set(agent, "multiThreadingTimeout", (short)0);
            AstarAlgorithm.WorkType? failedAs = null;
            agent.onFailed.AddListener(a => failedAs ??= a.Algorithm.workType);
            agent.StartSearch(new Vector3(8f, 0f, 1f), true);
            Assert.True(EngineHost.RunUntil(() => failedAs != null, 300));
            System.Threading.Thread.Sleep(300);
            // After a further 300 ms the work type is unchanged, so the failure was raised only
            // once the worker had stopped.
            Assert.Equal(failedAs, agent.Algorithm.workType);
        }

        [Fact]
        public void Agent_SearchingOverFrames_KeepsItsGridWhenTheMapIsResized_UntilItsSearchHasEnded()
        {
            var agent = Agent(false, out var map);
            // A frame budget of 0 spreads the search over several frames, so the resize lands
            // while it is still running.
            Set(agent, "incrementSearchTimeInFrame", 0f);
            var paths = new List<Vector2Int[]>();
            agent.onSuccess.AddListener(a => paths.Add(a.Algorithm.OriginalPath.Select(c => c.Position).ToArray()));
            agent.StartSearch(new Vector3(8f, 0f, 1f), true);
            EngineHost.Frames(10);
            map.Size = V(12, 12);
            Assert.True(EngineHost.RunUntil(() => paths.Count > 1, 600));
            // Every path found, before and after the resize, starts at (1, 1) and avoids the
            // static walls; a null cell reads as not blocked.
            Assert.All(paths, p => Assert.True(p[0] == V(1, 1) && !p.Any(c => map.StaticGrid.Get(c)?.Block == true), string.Join(" ", p)));
        }

        [Fact]
        public void LearningAgent_PlansWithTheCellsItHasSeen_RemembersObstaclesAndPricesAroundThemUntilTheMemoryFades()
        {
            // Two walls at x 5 and x 8 span z −0.5 to 8.5, cells 0 to 8, and a point priced 100
            // sits at (2, 12).
            var map = Map(20, 1f, (new Vector3(5f, 0f, 4f), new Vector3(1f, 0f, 9f)), (new Vector3(8f, 0f, 4f), new Vector3(1f, 0f, 9f)));
            var seen = Make("seen", map.transform, active: false, at: new Vector3(2f, 0f, 12f));
            seen.AddComponent<AstarObstaclePoint>().Price = 100;
            seen.SetActive(true);
            var go = Make("learner", map.transform, active: false, at: new Vector3(2f, 0f, 2f));
            var learn = go.AddComponent<AstarAgentLearnPersonality>();
            var agent = go.GetComponent<AstarAgent>();
            typeof(AstarAgentLearnPersonality).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(learn, null); // the editor's values
            learn.MemoryDuration = 2;
            Set(agent, "useMultiThread", false);
            go.SetActive(true);
            EngineHost.Frame();
            agent.StartSearch(new Vector3(10f, 0f, 2f), true);
            Assert.True(EngineHost.RunUntil(() => agent.IsSuccess, 120));

            // The map blocks (8, 3), but the agent's own grid holds only the wall at x 5 it has
            // seen; that nearer wall hides the one at x 8.
            Assert.True(map.DynamicGrid.Get(8, 3).Block);
            Assert.True(agent.Grid.Get(5, 3).Block);
            Assert.False(agent.Grid.Get(8, 3).Block);
            // So the plan crosses x 8 below z 9, through the wall it has not yet seen.
            Assert.Contains(agent.Algorithm.OriginalPath, c => c.Position.x == 8 && c.Position.y <= 8);

            int Price(int x, int y) => learn.BuildGrid.Get(x, y).Price;
            // The remembered price is at least 100 on the obstacle's cell and falls off with
            // distance from it, e.g. (2, 13) above (2, 17) above (2, 19).
            Assert.True(Price(2, 12) >= 100);
            Assert.True(Price(2, 13) > Price(2, 17) && Price(2, 17) > Price(2, 19) && Price(2, 8) > Price(2, 5));
            // Turning away and switching the obstacle off leaves only memory: with MemoryDuration
            // 2, the price at (2, 12) has fallen to between 30 and 70 after 61 frames and below 10
            // after 122, while the map's dynamic grid is already 0 there.
            go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            seen.SetActive(false);
            EngineHost.Frames(61);
            Assert.InRange(Price(2, 12), 30, 70);
            EngineHost.Frames(61);
            Assert.True(Price(2, 12) < 10);
            Assert.Equal(0, map.DynamicGrid.Get(2, 12).Price);
        }
    
        [Fact]
        public void LearningAgent_TellsOfTheObstaclesItSees_OnlyWithinItsMetaLearnDistance()
        {
            var map = Map(20, 1f);
            foreach (var at in new[] { new Vector3(2f, 0f, 4f), new Vector3(3f, 0f, 6f) })
                Make("trap", map.transform, at: at).AddComponent<AstarObstaclePoint>().Price = 50;
            var go = Make("learner", map.transform, active: false, at: new Vector3(2f, 0f, 2f));
            var learn = go.AddComponent<AstarAgentLearnPersonality>();
            typeof(AstarAgentLearnPersonality).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(learn, null);
            // From (2, 2), the trap at (2, 4) is 2 away and reported; (3, 6) is √17 ≈ 4.12 away,
            // past the distance 3, and is not.
            learn.MetaLearnDistance = 3;
            Set(go.GetComponent<AstarAgent>(), "useMultiThread", false);
            var seen = new List<Vector2Int>();
            learn.personalityEvents.onSeeObstacle.AddListener(list => seen.AddRange(list.Select(o => o.Position)));
            go.SetActive(true);
            EngineHost.Frame();
            Assert.Contains(V(2, 4), seen);
            Assert.DoesNotContain(V(3, 6), seen);
        }

        [Fact]
        public void LearningAgent_SweepsAllAroundFirst_AndPlansAroundAWallBehindIt()
        {
            // The wall spans x −0.5 to 6.5 at z 3, between the learner at (2, 5) and the target
            // (2, 1).
            var map = Map(10, 1f, (new Vector3(3f, 0f, 3f), new Vector3(7f, 0f, 1f)));
            var go = Make("learner", map.transform, active: false, at: new Vector3(2f, 0f, 5f));
            var learn = go.AddComponent<AstarAgentLearn>();
            var agent = go.GetComponent<AstarAgent>();
            // AstarAgentLearn is given its agent by field name before activation.
            Set(learn, "agent", agent);
            Set(agent, "useMultiThread", false);
            go.SetActive(true);
            EngineHost.Frame();
            agent.StartSearch(new Vector3(2f, 0f, 1f), true);
            Assert.True(EngineHost.RunUntil(() => agent.IsSuccess, 30));
            // The path avoids every static wall cell, so the learner had taken in the wall before
            // planning.
            Assert.DoesNotContain(agent.Algorithm.OriginalPath, c => map.StaticGrid.Get(c.Position).Block);
            EngineHost.Frames(130);
            var prices = learn.BuildGrid.cells.Select(c => c.Price).ToArray();
            EngineHost.Frames(130);
            // Once the sweep has settled, the BuildGrid prices are the same after another 130
            // frames.
            Assert.Equal(prices, learn.BuildGrid.cells.Select(c => c.Price));
        }

        [Fact]
        public void Walker_WalksItsCharacterAroundTheWallToTheTarget_OnTheFloor()
        {
            var agent = Agent(false, out var map);
            // The floor box's top face lies at y 0, under the whole map.
            Make("floor", at: new Vector3(5f, -0.5f, 5f)).AddComponent<BoxCollider>().size = new Vector3(20f, 1f, 20f);
            var target = Make("target", map.transform, at: new Vector3(8f, 0f, 1f));
            agent.gameObject.SetActive(false);
            var walker = agent.gameObject.AddComponent<AstarCharacterController>();
            var body = agent.gameObject.AddComponent<AlvoVel.CustomCharacterController>();
            // The walker moves through the custom controller given by field name, with
            // animation-driven movement off.
            Set(walker, "customCharacterController", body);
            Set(walker, "useMoveFromAnimation", false);
            walker.RotateSpeed = 2f; // the scene's value: the default 180 × degrees overshoots (notes W8)
            walker.Agent = agent;
            walker.Target = target.transform;
            agent.gameObject.SetActive(true);
            walker.StartWalk();
            var track = new List<Vector3>();
            Assert.True(EngineHost.RunUntil(() => { track.Add(agent.transform.position); return walker.IsComplete; }, 1200));
            Near(target.transform.position, agent.transform.position, 0.6f);
            Assert.Contains(track, p => p.z > 7.5f);
            // Every tracked position stays at y 0 and clear of the wall band x 4.5 to 5.5 unless
            // it is past z 7.5.
            Assert.All(track, p => Assert.True(Math.Abs(p.y) < 0.01f && (p.x < 4.5f || p.x > 5.5f || p.z > 7.5f), p.ToString()));
            Assert.True((walker.Flags & AstarCharacterController.AstarFlags.Below) != 0);
            // A 10-unit move left from near (8, 0, 1) hits the wall's face at x 5.5, returns Sides
            // and stops the body at about x 6.
            Assert.Equal(CollisionFlags.Sides, body.Move(Vector3.left * 10f));
            Assert.InRange(agent.transform.position.x, 5.9f, 6.1f);
        }
    
        [Fact]
        public void LinkedMap_SearchesItsWaypointGraph_AroundABlockedPoint()
        {
            var root = Make("graph");
            var points = new Dictionary<string, AstarLinkedMapPoint>();
            // Points A (0, 0), B (0, 5), C (5, 5), D (2, 2) and E (10, 5), each link added both
            // ways.
            foreach (var (name, x, z) in new[] { ("A", 0f, 0f), ("B", 0f, 5f), ("C", 5f, 5f), ("D", 2f, 2f), ("E", 10f, 5f) })
                points[name] = Make(name, root.transform, at: new Vector3(x, 0f, z)).AddComponent<AstarLinkedMapPoint>();
            foreach (var pair in new[] { "AB", "BC", "AD", "DC", "CE" })
            {
                points[pair[0].ToString()].link.Add(points[pair[1].ToString()]);
                points[pair[1].ToString()].link.Add(points[pair[0].ToString()]);
            }
            var map = root.AddComponent<AstarLinkedMap>();
            map.unitFactor = 1f;
            int resized = 0;
            map.onResize.AddListener(_ => resized++);
            map.Points = points.Values.ToList();
            // Assigning Points builds the map and raises onResize once.
            Assert.Equal(1, resized);

            string Route()
            {
                var a = new AstarAlgorithm(map.StaticGrid);
                Assert.True(a.Search(map.WorldToGridPosition(points["A"].position), map.WorldToGridPosition(points["E"].position)));
                // The path's cells are mapped back to the names of the points at those grid
                // positions.
                return string.Concat(a.Path.Select(c => points.First(p => map.WorldToGridPosition(p.Value.position) == c.Position).Key));
            }
            // Via D, A to C is about 2.83 + 4.24 = 7.07, against 5 + 5 = 10 via B, so the route
            // takes D.
            Assert.Equal("ADCE", Route());
            points["D"].block = true;
            map.Generate();
            // Blocking D and regenerating the grid sends the route through B.
            Assert.Equal("ABCE", Route());
        }

        [Fact]
        public void LinkedGrid_SearchesFromAPointWithMoreLinksThanASearchStepHolds_AndAgainThroughACellItWasGiven()
        {
            var hub = new AstarLinkedGrid(V(72, 1));
            // Cell 0 is linked to 70 cells and only cell 1 leads on to 71, so the search must
            // reach cell 1 among all of cell 0's links.
            for (int i = 1; i < 71; i++) ((AstarLinkedCell)hub.cells[0]).AddLink(hub.cells[i]);
            ((AstarLinkedCell)hub.cells[1]).AddLink(hub.cells[71]);
            Assert.True(new AstarAlgorithm(hub).Search(V(0, 0), V(71, 0)));

            var grid = new AstarLinkedGrid(V(3, 1));
            var added = new AstarLinkedCell { Position = V(3, 0) };
            // The added cell sits at x 3, outside the 3×1 size, and is put in with Set; the route
            // runs 0, added, 1, 2.
            grid.Set(added.Position, added);
            ((AstarLinkedCell)grid.cells[0]).AddLink(added);
            added.AddLink(grid.cells[1]);
            ((AstarLinkedCell)grid.cells[1]).AddLink(grid.cells[2]);
            var a = new AstarAlgorithm(grid) { useClosePointOnFailed = false };
            Assert.True(a.Search(V(0, 0), V(2, 0)));
            // The same search run twice succeeds both times; with the fallback off, true means the
            // real goal was reached.
            Assert.True(a.Search(V(0, 0), V(2, 0)));
        }

        [Fact]
        public void Profiler_TimesTheOutermostBeginToItsEnd_AndClearsWhenRead()
        {
            // The first read clears any time left from earlier profiling.
            AstarProfiler.GetAndClear();
            AstarProfiler.Begin(true);
            var outer = System.Diagnostics.Stopwatch.StartNew();
            // The nested Begin and End do not end the timing; only the outer End does, after the
            // 30 ms sleep.
            AstarProfiler.Begin();
            AstarProfiler.End();
            System.Threading.Thread.Sleep(30);
            AstarProfiler.End();
            outer.Stop();
            System.Threading.Thread.Sleep(30);
            // The total is at least about the 30 ms inside the outer pair and at most the
            // stopwatch time plus 5 ms, so the sleep after End is not counted; the second read is
            // 0.
            Assert.InRange(AstarProfiler.GetAndClear(), 0.025, outer.Elapsed.TotalSeconds + 0.005);
            Assert.Equal(0, AstarProfiler.GetAndClear());
        }
    }
}
