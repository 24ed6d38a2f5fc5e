/*
 * Holds a cell's position and the data the search reads (price, block and blind flags, tag), along
 * with internal search state that the algorithm fills each run and AstarGrid.ClearCalculation
 * resets. MergeTo and CopyTo transfer only price, flags and tag; Clear also drops meta.
 */
using UnityEngine;

namespace AlvoVel.Astar
{
    public class AstarCell
    {
        public Vector2Int Position;
        public int Price;
        public bool Block;
        public bool Blind;

        internal AstarCell parent;
        internal bool IsClosed;
        internal bool IsOpened;
        internal float Cost;
        internal float Heuristic;
        internal float Function;
        public object meta;
        public string Tag;
        public AstarCell()
        {

        }
        public AstarCell(Vector2Int position) : this()
        {
            Position = position;
        }
        public override string ToString()
        {
            return $"Cell({Position.x},{Position.y}|C:{Cost},H:{Heuristic},F:{Function}|{(IsOpened?"O":"")},{(IsClosed ? "C" : "")},{(Block ? "X" : "")})";
        }
        public virtual void MergeTo(AstarGrid dstGrid, AstarCell dst)
        {
            // Merging keeps the stricter values: the higher price, either flag, and the existing
            // tag when one is set.
            dst.Price = Mathf.Max(dst.Price, Price);
            dst.Block |= Block;
            dst.Blind |= Blind;
            dst.Tag = dst.Tag ?? Tag;
        }
        public virtual void CopyTo(AstarGrid dstGrid, AstarCell dst)
        {
            dst.Price = Price;
            dst.Block = Block;
            dst.Blind = Blind;
            dst.Tag = Tag;
        }
        public virtual void Clear()
        {
            Price = 0;
            Block = false;
            Blind = false;
            meta = null;
            Tag = null;
        }
    }
}
