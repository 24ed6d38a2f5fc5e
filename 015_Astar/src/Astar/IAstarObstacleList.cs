using System.Collections.Generic;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
    /// <summary>
    /// An obstacle made of other obstacles (the cells of a box or a sphere): the map applies each of them.
    /// </summary>
    [Preserve]
    public interface IAstarObstacleList : IAstarObstacle, IList<IAstarObstacle>
    {
    }
}
