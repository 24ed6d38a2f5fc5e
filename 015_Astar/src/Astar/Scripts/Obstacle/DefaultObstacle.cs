/*
 * Plain data for an obstacle on one grid cell, drawn as a sphere gizmo and recycled through one
 * static pool.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace AlvoVel.Astar
{
	/// <summary>
	/// 기본 Obstacle.
	/// </summary>
	[Preserve]
	public class DefaultObstacle : IAstarObstacle, IEquatable<DefaultObstacle>
	{
		/// <summary>
		/// One pool shared by every caller through Take and Release.
		/// </summary>
		private static ObjectPool<DefaultObstacle> pools = new ObjectPool<DefaultObstacle>() { initializeCount = 1000, increaseCount = 100 };
		public static DefaultObstacle Take() => pools.Take();
		public static void Release(DefaultObstacle obs) => pools.Release(obs);
		
		#region Base Properties
		public Vector2Int Position { get; set; }
		public int Price { get; set; }
		public GameObject gameObject { get; set; }
		/// <summary>
		/// Defaults to all bits, but Clear sets it to 0, so a cleared object matches no layer until
		/// it is set again.
		/// </summary>
		public LayerMask layer { get; set; } = -1;
		public string Tag { get; set; }
		public bool Block { get; set; }
		public bool Blind { get; set; }
		#endregion

		#region Generate Values
		public bool IsWarning { get; set; }
		public float Range { get; set; }
		public bool IsOverride { get; set; }
		public int Priority { get; set; }
		#endregion

		public virtual void DrawGizmos(AstarMap map)
		{
			Gizmos.color = IsWarning ? Color.green : Color.blue;
			Vector3 posIn3D = map.GridToWorldPosition(Position);
			Gizmos.DrawSphere(posIn3D, map.UnitFactor * 0.5f);
		}
		/// <summary>
		/// Matches only its own cell; Range plays no part.
		/// </summary>
		public bool Contains(Vector2Int pos)
		{
			return Position == pos;
		}
		
		public void Clear()
		{
			Position = Vector2Int.zero;
			Price = 0;
			gameObject = null;
			layer = 0;
			Tag = null;
			Block = false;
			Blind = false;
			IsWarning = false;
			Range = 0;
			IsOverride = false;
			Price = 0;
		}

		/// <summary>
		/// Equal only when other is this same instance.
		/// </summary>
		public bool Equals(DefaultObstacle other)
		{
			return other == this;
		}
	}
}
