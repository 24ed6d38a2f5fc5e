/*
 * Describes one obstacle entry placed on a grid cell: its position, tag, layer, price, flags for
 * blocking, blinding, warning and override, a priority, a containment test and gizmo drawing.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
    /// <summary>
    /// 길찾기 도중 장애물 개체.
    /// </summary>
    [Preserve]
    public interface IAstarObstacle
    {
        GameObject gameObject { get; set; }
        LayerMask layer { get; set; }
        Vector2Int Position { get; set; }

        string Tag { get; set; }
        int Price { get; set; }
        bool Block { get; set; }
        bool Blind { get; set; }
        bool IsWarning { get; set; }
        bool IsOverride { get; set; }
        int Priority { get; set; }

        bool Contains(Vector2Int pos);

        void DrawGizmos(AstarMap map);
    }
}
