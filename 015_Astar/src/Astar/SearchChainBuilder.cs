/*
 * Precomputes, per radius, a tree of grid offsets for line-of-sight tests and walks it around a
 * base cell. Build traces a line from the origin to every cell on the border square of the radius,
 * keeps the cells within the circle, and merges the lines into chains that share prefixes.
 * LoopChain walks the tree, asking a callback once per point whether sight passes, and stops
 * descending a branch soon after a failure. Results are cached in a static dictionary, and
 * per-point state lives on those cached Point objects, so walks over the same radius must not
 * overlap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 가시선 계산을 연속시키기 위한 트리형 체인을 생성하는 클래스입니다.
    /// </summary>
    public class SearchChainBuilder
    {
        /// <summary>
        /// 체인 하나입니다.
        /// </summary>
        [Serializable]
        public class Chain
        {
            public List<Point> points;
            public List<Chain> childs;

            internal Chain Parent;
        }

        [Serializable]
        public class Point
        {
            public Vector2Int point;

            /// <summary>
            /// This is per-walk state: searched marks that IsPass was asked and pass holds its
            /// answer; LoopChain clears both before walking.
            /// </summary>
            internal bool searched;
            internal bool pass;

            public override bool Equals(object obj)
            {
                // Equality is by grid coordinate only, matching GetHashCode, so List.Contains in
                // BuildChainSearcher finds a cell even through a new Point made by the implicit
                // conversion.
                if (obj is Point) return (Point)obj == this;
                else return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return point.GetHashCode();
            }

            public static bool operator ==(Point a, Point b) => a.point == b.point;
            public static bool operator !=(Point a, Point b) => a.point != b.point;

            public static implicit operator Vector2Int(Point p) => p.point;
            public static implicit operator Point(Vector2Int p) => new Point() { point = p };
        }

        /// <summary>
        /// 캐쉬된 체인.
        /// </summary>
        static Dictionary<int, List<Chain>> chains = new Dictionary<int, List<Chain>>();

        /// <summary>
        /// 체인을 가져옵니다.
        /// 캐쉬된 체인이 있으면, 가져옵니다.
        /// </summary>
        /// <param name="radius"></param>
        /// <returns></returns>
        public static List<Chain> GetChains(int radius)
        {
            List<Chain> result = null;
            // The first request for a radius builds and stores its chains; later requests return
            // the same list objects.
            if (chains.TryGetValue(radius, out result) == false)
            {
                result = new List<Chain>();

                Build(result, radius);

                chains.Add(radius, result);
            }

            return result;
        }

        /// <summary>
        /// 체인을 생성합니다.
        /// </summary>
        /// <param name="chains"></param>
        /// <param name="radius"></param>
        /// <param name="useValidFirst"></param>
        /// <returns></returns>
        public static List<Chain> Build(List<Chain> chains, int radius, bool useValidFirst = false)
        {

            var builder = new BuildChainSearcher(radius);
            builder.UseValidFirst = useValidFirst;

            // The four loops cover each side of the border square with one corner each, giving 8 ×
            // radius targets; radius 2 gives 16, and radius 0 gives none.
            for (int i = -radius; i < radius; i++) builder.Search(Vector2Int.zero, new Vector2Int(i, radius));
            for (int i = -radius; i < radius; i++) builder.Search(Vector2Int.zero, new Vector2Int(radius, -i));
            for (int i = -radius; i < radius; i++) builder.Search(Vector2Int.zero, new Vector2Int(-i, -radius));
            for (int i = -radius; i < radius; i++) builder.Search(Vector2Int.zero, new Vector2Int(-radius, i));

            // A list passed in is cleared and refilled; null gets a new list.
            chains = chains ?? new List<Chain>();
            chains.Clear();

            for (int i = 0; i < builder.allLink.Count; i++)
            {
                List<Point> points = builder.allLink[i];
                MakeChain(0, chains, points);
            }

            return chains;
        }

        /// <summary>
        /// rev2, 재귀 방식으로 생성합니다.
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="items"></param>
        /// <param name="input"></param>
        static void MakeChain(int depth, List<Chain> items, List<Point> input)
        {
            // Finds the sibling sharing the longest prefix with input; on a tie the first one
            // found wins, because the comparison is strict.
            int temp;
            int index = 0;
            Chain item = null;
            for (int i = 0; i < items.Count; i++)
            {
                for (temp = 0; temp < items[i].points.Count && temp < input.Count; temp++)
                {
                    if (items[i].points[temp] != input[temp])
                    {
                        break;
                    }
                }

                if (temp > index)
                {
                    index = temp;
                    item = items[i];
                }
            }

            // A shared prefix of at least two points merges input into that chain; for example,
            // existing [a, b, c, d] and input [a, b, e] become [a, b] with children [c, d] and
            // [e].
            if (index >= 2 && item != null)
            {
                bool isTake = false;
                if (index != item.points.Count)
                {
                    isTake = true;
                    Chain newChain = new Chain() { points = new List<Point>(index) };
                    for (int i = 0; i < index; i++) newChain.points.Add(item.points[i]);

                    item.points.RemoveRange(0, index);
                    // The new prefix chain goes to the end of the sibling list, so sibling order
                    // changes after a split.
                    items.Remove(item);
                    items.Add(newChain);
                    newChain.Parent = item.Parent;
                    item.Parent = newChain;

                    newChain.childs = new List<Chain>() { item };
                    item = newChain;
                }

                input = new List<Point>(input);
                input.RemoveRange(0, index);

                // The tail becomes a direct child after a split, when the chain has no children
                // yet, or past depth 7; otherwise it is merged further down the tree.
                if (isTake == true || item.childs == null || depth > 7)
                {
                    item.childs = item.childs ?? new List<Chain>();
                    item.childs.Add(new Chain() { points = input, Parent = item });
                }
                else
                {
                    MakeChain(depth + 1, item.childs, input);
                }
            }
            else
            {
                items.Add(new Chain() { points = input });
            }
        }



        /// <summary>
        /// 시각 범위 안의 체인을 순회합니다.
        /// </summary>
        public static void LoopChain(Vector2Int basePosition, int radius, float myAngle, float viewAngle, Func<Vector2Int, bool, bool> IsPass, int throwCount = 0)
        {
            LoopChain(basePosition, GetChains(radius), myAngle, viewAngle, IsPass, throwCount);
        }

        public static void LoopChain(Vector2Int basePosition, List<SearchChainBuilder.Chain> inputChains, float myAngle, float viewAngle, Func<Vector2Int, bool, bool> IsPass, int throwCount = 0)
        {
            Reset(inputChains);

            LoopChain(0, inputChains, false, int.MaxValue);

            void Reset(List<SearchChainBuilder.Chain> chains)
            {
                for (int i = 0; i < chains.Count; i++)
                {
                    var chain = chains[i];
                    for (int j = 0; j < chain.points.Count; j++)
                    {
                        chain.points[j].searched = false;
                        chain.points[j].pass = false;
                    }
                    if (chain.childs != null)
                    {
                        Reset(chain.childs);
                    }
                }
            }

            void LoopChain(int depth, List<SearchChainBuilder.Chain> chains, bool failedParent, int availableRead)
            {
                // 시각범위 체크, depth = 0 인 체인에만 해당함.
                for (int i = 0; i < chains.Count; i++)
                {
                    if (depth == 0 && viewAngle < 360)
                    {
                        // Only top-level chains are filtered by view: chain i of n sits at i / n ×
                        // 360 − 45 degrees. With myAngle 0 and viewAngle 90, a chain at 45 is kept
                        // and one at 135 is skipped.
                        var angle = i * 1.0f / chains.Count * 360f - 45f;
                        if (Mathf.Abs(Mathf.DeltaAngle(myAngle, angle)) > viewAngle * 0.5f)
                        {
                            continue;
                        }
                    }


                    // Each sibling starts from the parent's budget, which is unbounded until a
                    // point fails.
                    var read = availableRead;
                    bool fail = failedParent;

                    var chain = chains[i];
                    // trace point
                    for (int j = 0; j < chain.points.Count && read > 0; j++)
                    {
                        if (--read < 0) break;

                        if (chain.points[j].searched == false)
                        {
                            chain.points[j].searched = true;
                            // IsPass gets the cell and whether an earlier point on this path has
                            // already failed.
                            chain.points[j].pass = IsPass.Invoke(basePosition + chain.points[j].point, fail);
                        }

                        if (fail == false && chain.points[j].pass == false)
                        {
                            fail = true;
                            // After the first failure, only throwCount more points are read along
                            // this path, counting into child chains; with the default of 0,
                            // nothing after the failing point is read.
                            read = throwCount;
                        }
                    }

                    if ((read > 0 || fail == false) && chain.childs != null)
                    {
                        LoopChain(depth + 1, chain.childs, fail, read);
                    }
                }
            }
        }



        /// <summary>
        /// 체인을 구축하는 서처입니다.
        /// </summary>
        class BuildChainSearcher : BaseLineSearch
        {
            float sqrMagnitude;
            List<Point> link;

            public List<List<Point>> allLink = new List<List<Point>>();

            public BuildChainSearcher(float radius)
            {
                UseValidGoal = true;
                UseAdvanceSearch = false;
                // A cell is kept when it lies within the circle; for radius 2 the limit is 4, so
                // the corner (2, 2), at 8, is left out.
                sqrMagnitude = radius * radius;
            }

            public override bool Search(Vector2Int start, Vector2Int goal)
            {
                link = link ?? new List<Point>();
                base.Search(start, goal);
                if (link.Count > 0)
                {
                    // Sorting by distance from the origin makes each list run outward, so lines
                    // share their leading points.
                    link.Sort((a, b) => a.point.sqrMagnitude.CompareTo(b.point.sqrMagnitude));
                    allLink.Add(link);
                    // A non-empty list is handed over and a new one is made next time; an empty
                    // one stays and is reused.
                    link = null;
                }
                return true;
            }

            protected override bool IsPass(Vector2Int pos)
            {
                if (pos.sqrMagnitude <= sqrMagnitude && !link.Contains(pos))
                {
                    link.Add(pos);
                }
                // Accepts every cell; collecting them is this searcher's only effect.
                return true;
            }
        }

    }

}
