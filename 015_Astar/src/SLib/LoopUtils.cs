using System.Collections.Generic;
using UnityEngine;

namespace SLib
{
    public static class LoopUtils
    {
        /// <summary>
        /// The centre, then the square rings around it, each one cell wider, without end: the caller stops.
        /// </summary>
        public static IEnumerable<Vector2Int> SquareCircle(Vector2Int center)
        {
            yield return center;
            // There is no upper bound on r. The caller must stop the enumeration, or it never
            // ends.
            for (int r = 1; ; r++)
            {
                // Ring r holds 8r cells. The top and bottom rows take the corners and the side
                // columns skip them, so r = 1 gives 6 + 2 = 8.
                for (int x = -r; x <= r; x++) { yield return center + new Vector2Int(x, -r); yield return center + new Vector2Int(x, r); }
                for (int y = -r + 1; y < r; y++) { yield return center + new Vector2Int(-r, y); yield return center + new Vector2Int(r, y); }
            }
        }
    }
}
