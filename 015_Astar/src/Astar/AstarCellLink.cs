/*
 * Holds two linked cells and their travel cost; valid when both are set.
 */
namespace AlvoVel.Astar
{
    public struct AstarCellLink
    {
        public AstarCell a;
        public AstarCell b;
        public float distance;
        public bool IsValid()
        {
            return a != null && b != null;
        }
    }
}
