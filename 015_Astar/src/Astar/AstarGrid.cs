/*
 * Stores cells in a row-major array (index = y * Size.x + x) and answers position lookups,
 * returning null for positions off the grid. FindClosestCells fills the caller's buffers with the
 * 4 or 8 surrounding cells and their step costs, then appends the far end of each link touching
 * the cell, which is how the search reaches linked cells. Links are an undirected list of cell
 * pairs; MergeTo and CopyTo move cell data to another grid and rebuild the links on that grid's
 * own cells. AstarLinkedGrid replaces the row-major lookup with a scan by position and takes
 * neighbours only from each AstarLinkedCell's own link list.
 */
using System;
using UnityEngine;

namespace AlvoVel.Astar
{
    using System.Collections.Generic;
    public class AstarGrid
    {
        public Vector2Int Size;
        /// <summary>
        /// Counts the cells in use, which can be fewer than cells.Length after a shrink.
        /// </summary>
        public int Length;

        public AstarCell[] cells;

        /// <summary>
        /// When true, FindClosestCells also returns the four diagonal cells at cost CROSS_VALUE.
        /// </summary>
        public bool useDiagonalBlock;

        public List<AstarCellLink> links;
        public AstarGrid() { }
        public AstarGrid(int width, int height) : this(new Vector2Int(width, height))
        {

        }

        public AstarGrid(Vector2Int size)
        {
            Generate(size);
        }

        /// <summary>
        /// Builds a single row of the given width.
        /// </summary>
        public void Generate(int size)
        {
            Generate(new Vector2Int(size, 1));
        }

        /// <summary>
        /// A size equal to the current Size returns early, so the cells keep their data; any other
        /// size rebuilds and clears every cell and link. A fresh grid has Size (0,0), so generating
        /// that size leaves cells null.
        /// </summary>
        public virtual void Generate(Vector2Int size)
        {
            int totalSize = size.x * size.y;
            if (size == Size) return;
            Size = size;
            Length = totalSize;
            GenerateInternal();
        }

        protected virtual AstarCell CreateCell()
        {
            return new AstarCell();
        }
        /// <summary>
        /// Reuses existing cell objects and only grows the array, so after a shrink the slots past
        /// Length stay as they were. Positions are reassigned from the index: with width 3, index 7
        /// becomes (1,2).
        /// </summary>
        protected virtual void GenerateInternal()
        {
            if (cells == null)
                cells = new AstarCell[Length];
            else if (cells.Length < Length) System.Array.Resize(ref cells, Length);

            for (int i = 0; i < Length; i++)
            {
                var cell = cells[i] ?? CreateCell();

                cell.Position = new Vector2Int(i % Size.x, i / Size.x);
                cells[i] = cell;

            }
            Clear();
        }
        public virtual void Clear()
        {
            for (int i = 0; i < Length; i++)
            {
                cells[i].Clear();
            }
            ClearLink();
        }
        public virtual void ClearPrice()
        {
            for (int i = 0; i < Length; i++)
            {
                cells[i].Price = 0;
            }
        }
        /// <summary>
        /// Resets only the search fields and leaves price, flags and tag in place; the algorithm
        /// calls it before each search.
        /// </summary>
        public virtual void ClearCalculation()
        {
            for (int i = 0; i < Length; i++)
            {

                cells[i].IsOpened = false;
                cells[i].IsClosed = false;
                cells[i].Cost = 0;
                cells[i].Heuristic = 0;
                cells[i].Function = 0;
                cells[i].parent = null;
            }
        }

        public int GetIndex(Vector2Int pos) => GetIndex(pos.x, pos.y);
        /// <summary>
        /// Off-grid coordinates give -1, which Get turns into null; with width 4, (2,3) maps to 14.
        /// </summary>
        public virtual int GetIndex(int x, int y)
        {
            if (x < 0 || x >= Size.x || y < 0 || y >= Size.y) return -1;
            return y * Size.x + x;
        }
        public int GetClosestIndex(Vector2Int pos) => GetClosestIndex(pos.x, pos.y);
        /// <summary>
        /// Clamps each axis into range: on a 10 by 10 grid, (-3,12) becomes (0,9), index 90.
        /// </summary>
        public virtual int GetClosestIndex(int x, int y)
        {
            if (x < 0) x = 0;
            else if (x >= Size.x) x = Size.x - 1;
            if (y < 0) y = 0;
            else if (y >= Size.y) y = Size.y - 1;
            return y * Size.x + x;
        }
        public AstarCell Get(Vector2Int pos) => Get(GetIndex(pos));
        public AstarCell Get(int x, int y) => Get(GetIndex(x, y));
        /// <summary>
        /// Only -1 is treated as missing; any other index goes straight to the array.
        /// </summary>
        public virtual AstarCell Get(int index)
        {
            if (index == -1)
            {
                return null;
            }
            return cells[index];
        }

        public void Set(Vector2Int pos, AstarCell cell) => Set(GetIndex(pos), cell);
        public void Set(int x, int y, AstarCell cell) => Set(GetIndex(x, y), cell);
        public virtual void Set(int index, AstarCell cell)
        {
            if (index == -1) return;
            cells[index] = cell;
        }
        /// <summary>
        /// The order matches the neighbour slots below: four orthogonal steps at 1 and four
        /// diagonal ones at the square root of 2.
        /// </summary>
        public readonly static float[] COST = { DIR_VALUE, DIR_VALUE, DIR_VALUE, DIR_VALUE, CROSS_VALUE, CROSS_VALUE, CROSS_VALUE, CROSS_VALUE };
        public const float DIR_VALUE = 1f;
        public const float CROSS_VALUE = 1.41421356f;// Mathf.Sqrt(2);

        /// <summary>
        /// Slots for off-grid neighbours hold null and still count. Link ends are appended with the
        /// link's distance as their step cost, stopping once count + 1 reaches the buffer length.
        /// </summary>
        public virtual int FindClosestCells(AstarCell cell, AstarCell[] result, float[] prices)
        {
            int count;
            int x = cell.Position.x;
            int y = cell.Position.y;

            result[0] = Get(x, y - 1);
            result[1] = Get(x, y + 1);
            result[2] = Get(x - 1, y);
            result[3] = Get(x + 1, y);
            prices[0] = COST[0];
            prices[1] = COST[1];
            prices[2] = COST[2];
            prices[3] = COST[3];
            if (useDiagonalBlock)
            {
                result[4] = Get(x - 1, y - 1);
                result[5] = Get(x + 1, y - 1);
                result[6] = Get(x - 1, y + 1);
                result[7] = Get(x + 1, y + 1);
                prices[4] = COST[4];
                prices[5] = COST[5];
                prices[6] = COST[6];
                prices[7] = COST[7];
                count = 8;
            }
            else
            {
                count = 4;
            }

            if (links != null)
            {
                AstarCellLink link;
                for (int i = 0; i < links.Count; i++)
                {
                    if (count + 1 >= result.Length) break;
                    link = links[i];
                    if (link.a == cell)
                    {
                        result[count] = link.b;
                        prices[count++] = link.distance;
                    }
                    else if (link.b == cell)
                    {
                        result[count] = link.a;
                        prices[count++] = link.distance;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Combines into dst: the higher price, Block or Blind if either grid has it, and dst's tag
        /// unless it is null. A length mismatch regenerates dst first, which clears it. dst's links
        /// are replaced by copies pointing at dst's cells at the same indices.
        /// </summary>
        public virtual bool MergeTo(AstarGrid dst)
        {
            if (dst.Length != Length)
            {
                dst.Generate(Size);
            }

            for (int i = 0; i < dst.Length; i++)
            {
                var dstCell = dst.cells[i];
                var srcCell = cells[i];

                srcCell.MergeTo(dst, dstCell);
            }
            if (links != null)
            {
                if (dst.links == null) dst.links = new List<AstarCellLink>();
                dst.links.Clear();
                for (int i = 0; i < links.Count; i++)
                {
                    int indexA = GetIndex(links[i].a.Position);
                    int indexB = GetIndex(links[i].b.Position);
                    dst.links.Add(new AstarCellLink { a = dst.cells[indexA], b = dst.cells[indexB], distance = links[i].distance });
                }
            }
            else
            {
                dst.links?.Clear();
            }
            return true;
        }
        /// <summary>
        /// Works like MergeTo but overwrites dst's cell data, and link ends are resolved by
        /// position in dst.
        /// </summary>
        public virtual bool CopyTo(AstarGrid dst)
        {
            if (dst.Length != Length)
            {
                dst.Generate(Size);
            }

            for (int i = 0; i < dst.Length; i++)
            {
                var dstCell = dst.cells[i];
                var srcCell = cells[i];

                srcCell.CopyTo(dst, dstCell);
            }
            if (links != null)
            {
                if (dst.links == null) dst.links = new List<AstarCellLink>();
                dst.links.Clear();
                for (int i = 0; i < links.Count; i++)
                {
                    dst.links.Add(new AstarCellLink { a = dst.Get(links[i].a.Position), b = dst.Get(links[i].b.Position), distance = links[i].distance });
                }
            }
            else
            {
                dst.links?.Clear();
            }
            return true;
        }
        /// <summary>
        /// Endpoints are looked up by position, so the stored link refers to this grid's cells. A
        /// pair already linked in either order only has its distance updated; since AstarCellLink
        /// is a struct, the changed copy is written back into the list.
        /// </summary>
        public void AddLink(AstarCellLink srcLink)
        {
            var a = Get(srcLink.a.Position);
            var b = Get(srcLink.b.Position);
            AstarCellLink link = default;
            var foundIndex = -1;
            if (links == null) links = new List<AstarCellLink>();
            else foundIndex = IndexOfLink(a, b);
            if (foundIndex == -1)
            {
                link.a = a;
                link.b = b;
            }
            else
            {
                link = links[foundIndex];
            }
            link.distance = srcLink.distance;

            if (foundIndex == -1) links.Add(link);
            else links[foundIndex] = link;
        }
        /// <summary>
        /// The distance is the straight-line distance times priceFactor: (0,0) to (3,4) with a
        /// factor of 2 gives 10.
        /// </summary>
        public void AddLink(AstarCell a, AstarCell b, float priceFactor)
        {
            AstarCellLink link = default;
            var foundIndex = -1;
            if (links == null) links = new List<AstarCellLink>();
            else foundIndex = IndexOfLink(a, b);
            if (foundIndex == -1)
            {
                link.a = a;
                link.b = b;
            }
            else
            {
                link = links[foundIndex];
            }
            link.distance = Vector2Int.Distance(a.Position, b.Position) * priceFactor;

            if (foundIndex == -1) links.Add(link);
            else links[foundIndex] = link;
        }
        public void RemoveLink(AstarCell a, AstarCell b)
        {
            var index = IndexOfLink(a, b);
            if (index != -1)
            {
                links.RemoveAt(index);
            }
        }
        public bool IsLink(AstarCell a, AstarCell b)
        {
            return IndexOfLink(a, b) != -1;
        }
        public bool IsLink(Vector2Int pos)
        {
            if (links != null)
            {
                AstarCellLink foundLink;
                for (int i = 0; i < links.Count; i++)
                {
                    foundLink = links[i];
                    if (foundLink.a.Position == pos || foundLink.b.Position == pos)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Matches a pair in either order and returns the first hit, or -1.
        /// </summary>
        int IndexOfLink(AstarCell a, AstarCell b)
        {
            if (links != null)
            {
                AstarCellLink foundLink;
                for (int i = 0; i < links.Count; i++)
                {
                    foundLink = links[i];
                    if ((foundLink.a == a && foundLink.b == b) ||
                        (foundLink.b == a && foundLink.a == b))
                        return i;
                }
            }
            return -1;
        }
        AstarCellLink FindLink(AstarCell a, AstarCell b)
        {
            if (links != null)
            {
                var foundIndex = IndexOfLink(a, b);
                if (foundIndex != -1)
                    return links[foundIndex];
            }
            return default;
        }
        /// <summary>
        /// Returns the first link touching point, or a default link whose IsValid is false.
        /// </summary>
        public AstarCellLink FindLink(Vector2Int point)
        {
            if (links != null)
            {
                for (int i = 0; i < links.Count; i++)
                {
                    if (links[i].a.Position == point ||
                        links[i].b.Position == point)
                        return links[i];
                }
            }
            return default;
        }
        public void ClearLink()
        {
            links?.Clear();
        }
        /// <summary>
        /// Writes one line per row and one tab-terminated entry per cell: 'b' if blind, 'x' if
        /// blocked, then Price / 10 with integer division (25 gives 2), and the tag in parentheses
        /// when present.
        /// </summary>
        public virtual void SaveFile(string path)
        {
            var sb = new System.Text.StringBuilder();
            for (int y = 0; y < Size.y; y++)
            {
                for (int x = 0; x < Size.x; x++)
                {
                    var c = Get(x, y);
                    if (c.Blind) sb.Append("b");
                    if (c.Block) sb.Append("x");
                    sb.Append(c.Price / 10);
                    if(c.Tag.IsExists()) sb.Append("(" + c.Tag + ")");
                    sb.Append("\t");
                }
                sb.AppendLine();
            }
            FileHelper.WriteAllText(path, sb.ToString(), null, true, true);
        }
    }

    /// <summary>
    /// Keeps its own neighbours in link, and prices holds the distance to each of them at the same
    /// index.
    /// </summary>
    public class AstarLinkedCell : AstarCell
    {
        public List<AstarCell> link = new List<AstarCell>();
        public List<float> prices = new List<float>();

        /// <summary>
        /// Recomputes every distance from the current positions; the linked grid's FindClosestCells
        /// calls it on every expansion.
        /// </summary>
        public void CalcPrices()
        {
            prices.Clear();
            for (int i = 0; i < link.Count; i++)
            {
                prices.Add(Vector2.Distance(Position, link[i].Position));
            }
        }
        public bool ContainsLink(AstarLinkedCell d)
        {
            // A null link list counts as containing every cell.
            if (link == null) return true;
            return link.IndexOf(d) != -1;
        }
        /// <summary>
        /// Duplicates are ignored, which keeps link and prices in step.
        /// </summary>
        public void AddLink(AstarCell cell)
        {
            if (!link.Contains(cell))
            {
                link.Add(cell);
                prices.Add(Vector2.Distance(cell.Position, Position));
            }
        }
        public override void Clear()
        {
            base.Clear();
            link.Clear();
            prices.Clear();
        }
    }

    [Serializable]
    public class AstarLinkedGrid : AstarGrid
    {
        public AstarLinkedGrid() { }
        public AstarLinkedGrid(Vector2Int size) : base(size) { }

        protected override AstarCell CreateCell()
        {
            return new AstarLinkedCell();
        }
        /// <summary>
        /// Scans all cells for a matching position and returns the first hit, so lookup time grows
        /// with the number of cells.
        /// </summary>
        public override int GetIndex(int x, int y)
        {
            var v = new Vector2Int(x, y);
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i].Position == v)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Index -1 (a position with no cell) appends the cell, growing the array and Length by
        /// one.
        /// </summary>
        public override void Set(int index, AstarCell cell)
        {
            if (index == -1)
            {
                index = cells.Length;
                System.Array.Resize(ref cells, cells.Length + 1);
                Length = cells.Length;
            }
            cells[index] = cell;
        }


        /// <summary>
        /// Picks the cell nearest in a straight line, the first one on ties; returns -1 when there
        /// are no cells.
        /// </summary>
        public override int GetClosestIndex(int x, int y)
        {
            var pos = new Vector2Int(x, y);
            float minDist = float.MaxValue;
            int minIndex = -1;
            for (int i = 0; i < cells.Length; i++)
            {
                var dist = Vector2Int.Distance(cells[i].Position, pos);
                if (dist < minDist)
                {
                    minDist = dist;
                    minIndex = i;
                }
            }
            return minIndex;
        }


        /// <summary>
        /// Uses only the cell's own link list, not the grid's links or diagonals, and copies at
        /// most the buffer length; returns 0 for plain cells and for cells with no links.
        /// </summary>
        public override int FindClosestCells(AstarCell cellArgs, AstarCell[] result, float[] prices)
        {
            if (cellArgs is AstarLinkedCell cell && !cell.link.IsEmpty())
            {
                cell.CalcPrices();
                cell.link.CopyTo(0, result, 0, Mathf.Min(cell.link.Count, result.Length));
                cell.prices.CopyTo(0, prices, 0, Mathf.Min(cell.prices.Count, prices.Length));
                return Mathf.Min(cell.link.Count, result.Length);
            }
            return 0;
        }
    }
}
