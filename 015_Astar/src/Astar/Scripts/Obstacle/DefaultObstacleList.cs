/*
 * Groups child obstacles under one obstacle that has its own base values. Cell tests and gizmo
 * drawing walk the children, and ApplyChildren pushes the group's values down to them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
	[Preserve]
	public class DefaultObstacleList : List<IAstarObstacle>, IAstarObstacleList
	{
		#region Base Properties
		public Vector2Int Position { get; set; }
		public int Price { get; set; }
		public GameObject gameObject { get; set; }
		public LayerMask layer { get; set; } = -1;
		public string Tag { get; set; }
		public bool Block { get; set; }
		public bool Blind { get; set; }
		#endregion

		#region Generate Values
		public bool IsWarning { get; set; }
		public bool IsOverride { get; set; }
		public int Priority { get; set; }
		#endregion
		/// <summary>
		/// 연장선.
		/// </summary>
		public bool Contains(Vector2Int pos)
		{
			// The group's own cell matches first; child lists recurse through their own Contains.
			if (Position == pos) return true;
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Contains(pos))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// 참조를 갱신해야할 때. DefaultObstacle의 속성을 자식들에 부여합니다.
		/// </summary>
		public void ApplyChildren()
		{
			for (int i = 0; i < Count; i++)
			{
				// Only DefaultObstacle children are updated; their Position, Priority and
				// IsWarning are left as they were.
				var elem = this[i] as DefaultObstacle;
				if (elem != null)
				{
					elem.Price = Price;
					elem.gameObject = gameObject;
					elem.layer = layer;
					elem.Block = Block;
					elem.Blind = Blind;
					elem.IsOverride = IsOverride;
					elem.Tag = Tag;
					elem.Price = Price;
				}
			}
		}
		public void DrawGizmos(AstarMap map)
		{
			for (int i = 0; i < Count; i++)
			{
				var iterObstacle = this[i] as DefaultObstacle;
				if (iterObstacle != null)
				{
					iterObstacle.DrawGizmos(map);
				}
				// A child cannot be both a DefaultObstacle and a DefaultObstacleList, so at most
				// one branch draws it, and other obstacle kinds are not drawn.
				var iterObstacleList = this[i] as DefaultObstacleList;
				if (iterObstacleList != null)
				{
					iterObstacleList.DrawGizmos(map);
				}
			}
		}
	}
}
