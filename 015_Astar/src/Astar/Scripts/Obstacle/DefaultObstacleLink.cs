/*
 * A DefaultObstacle that also holds a Link to another linked obstacle and draws no gizmo.
 */
using UnityEngine;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
	/// <summary>
	/// 연동 장애물
	/// </summary>
	[Preserve]
	public class DefaultObstacleLink : DefaultObstacle, IAstarObstacleLink
	{
		public IAstarObstacleLink Link { get; set; }

		public override void DrawGizmos(AstarMap map) { }
	}
}
