using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoVel.Astar;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Seltevel.Tests
{
    /// <summary>015_Astar: the grid search, line checks and view flood, then the map, obstacles, agents and walker in the frame loop.</summary>
    [Collection("Engine")]
    public class Astar015Tests : IDisposable
    {
        readonly List<GameObject> made = new List<GameObject>();

        public void Dispose()
        {
            foreach (var go in made) Object.DestroyImmediate(go);
        }

        static Vector2Int V(int x, int y) => new Vector2Int(x, y);
        static Vector2Int[] Cells(AstarAlgorithm a) => a.Path.Select(c => c.Position).ToArray();

        // ---- grid search, line checks, view flood ----------------------------------------------------------

        [Fact]
        public void Search_GoesAroundBlockedAndPricedCells_StepByStep_AndFallsBackToTheNearestReachableCell()
        {
            var grid = new AstarGrid(5, 5);
            for (int y = 0; y < 4; y++) grid.Get(2, y).Block = true;
            var a = new AstarAlgorithm(grid);
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            var path = Cells(a);
            Assert.Equal(V(0, 0), path[0]);
            Assert.Equal(V(4, 0), path.Last());
            Assert.Contains(V(2, 4), path);
            Assert.All(path.Zip(path.Skip(1), (p, q) => (q - p).sqrMagnitude), d => Assert.Equal(1, d));

            grid.useDiagonalBlock = true;
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            Assert.True(a.Path.Count < path.Length);
            Assert.Contains(Cells(a).Zip(Cells(a).Skip(1), (p, q) => (q - p).sqrMagnitude), d => d == 2);

            grid.Get(2, 4).Price = 50;
            a.AvailablePrice = 50;
            a.useClosePointOnFailed = false;
            Assert.False(a.Search(V(0, 0), V(4, 0)));
            a.useClosePointOnFailed = true;
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            Assert.Equal(V(1, 0), a.Goal);
            Assert.Equal(V(1, 0), a.Path.Last().Position);

            var open = new AstarGrid(5, 3);
            open.Get(2, 1).Price = 5;
            var b = new AstarAlgorithm(open) { Start = V(0, 1), Goal = V(4, 1) };
            var steps = b.SearchProcess(false);
            Assert.True(steps.MoveNext());
            Assert.Equal(AstarAlgorithm.WorkType.Init, b.workType);
            int count = 1;
            while (steps.MoveNext()) count++;
            Assert.True(count > 2);
            Assert.Equal(AstarAlgorithm.WorkType.Success, b.workType);
            Assert.DoesNotContain(V(2, 1), Cells(b));
        }

        [Fact]
        public void Search_TakesALinkAcrossAWall_AndShrinksThePathToCornersThatDoNotCutWalls()
        {
            var grid = new AstarGrid(5, 5);
            for (int y = 0; y < 5; y++) grid.Get(2, y).Block = true;
            var a = new AstarAlgorithm(grid);
            Assert.False(a.Search(V(0, 0), V(4, 0)) && a.Goal == V(4, 0));
            grid.AddLink(grid.Get(1, 0), grid.Get(3, 0), 1f);
            Assert.True(a.Search(V(0, 0), V(4, 0)));
            Assert.Equal(new[] { V(0, 0), V(1, 0), V(3, 0), V(4, 0) }, Cells(a));

            var block = new AstarGrid(6, 6);
            foreach (var cell in block.cells) cell.Block = cell.Position.x >= 1 && cell.Position.y >= 1;
            var l = new AstarAlgorithm(block);
            Assert.True(l.Search(V(0, 5), V(5, 0)));
            l.BuildSimplyPath();
            Assert.Equal(new[] { V(0, 5), V(0, 0), V(5, 0) }, Cells(l));
            Assert.Equal(11, l.OriginalPath.Count);
        }

        [Fact]
        public void Grid_ReshapesWhenOnlyItsSidesChange_AndCopiesOrMergesIntoTheDestinationKeepingTheSource()
        {
            var grid = new AstarGrid(10, 20);
            grid.Generate(V(20, 10));
            Assert.Equal(V(20, 10), grid.Size);
            Assert.Equal(V(19, 9), grid.Get(199).Position);

            var src = new AstarGrid(3, 3);
            src.Get(1, 2).Block = true;
            src.Get(2, 1).Price = 7;
            src.AddLink(src.Get(0, 0), src.Get(2, 2), 1f);
            foreach (var dst in new[] { new AstarGrid(2, 2), new AstarGrid(1, 1) })
            {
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
            grid.Get(2, 2).Block = true;
            grid.Get(2, 0).Blind = true;
            grid.Get(2, 4).Tag = "door";
            var a = new AstarAlgorithm(grid);
            Assert.True(a.IsThrowPath(V(0, 1), V(4, 1)));
            Assert.False(a.IsThrowPath(V(0, 0), V(4, 4)));
            Assert.False(a.IsThrowPath(V(0, 1), V(4, 3)));
            Assert.False(a.IsThrowPath(V(0, 2), V(4, 2)));
            Assert.False(a.IsThrowPath(V(1, 2), V(2, 2)));
            Assert.False(a.IsThrowPath(V(2, 2), V(2, 1)));
            Assert.True(a.IsThrowPath(V(0, 0), V(4, 0)));
            Assert.False(a.IsSeeThrowPath(V(0, 0), V(4, 0)));
            Assert.True(a.IsSeeThrowPath(V(0, 2), V(1, 2)));
            Assert.False(a.IsThrowPath(V(0, 4), V(4, 4)));
            a.includeTag = new[] { "door" };
            Assert.True(a.IsThrowPath(V(0, 4), V(4, 4)));
        }

        [Fact]
        public void ViewFlood_VisitsTheConeOutward_StopsBehindWalls_AndLooksThrowCountCellsPast()
        {
            var seen = new List<(Vector2Int cell, bool failed)>();
            Func<Vector2Int, bool, bool> look = (cell, failed) => { seen.Add((cell, failed)); return cell != V(5, 7); };

            SearchChainBuilder.LoopChain(V(5, 5), 3, 0f, 90f, look);
            Assert.NotEmpty(seen);
            Assert.All(seen, s => Assert.True(s.cell.y > 5 && Math.Abs(s.cell.x - 5) <= s.cell.y - 5, s.cell.ToString()));
            Assert.DoesNotContain(seen, s => s.cell == V(5, 8));

            seen.Clear();
            SearchChainBuilder.LoopChain(V(5, 5), 3, 0f, 90f, look, 1);
            Assert.Contains((V(5, 8), true), seen);

            foreach (int radius in new[] { 2, 4 })
            {
                seen.Clear();
                SearchChainBuilder.LoopChain(V(0, 0), radius, 0f, 360f, (cell, failed) => { seen.Add((cell, failed)); return true; });
                var disc = from x in Enumerable.Range(-radius, 2 * radius + 1) from y in Enumerable.Range(-radius, 2 * radius + 1)
                           where x * x + y * y <= radius * radius && (x, y) != (0, 0) select V(x, y);
                Assert.Equal(disc.OrderBy(v => (v.x, v.y)), seen.Select(s => s.cell).Distinct().OrderBy(v => (v.x, v.y)));
            }
        }
    }
}
