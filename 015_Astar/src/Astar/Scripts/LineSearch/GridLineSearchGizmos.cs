/*
 * Records every search and every cell check into lists for gizmo drawing, then defers to
 * GridLineSearch; the lists keep growing until Clear is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlvoVel.Astar
{
	/// <summary>
	/// Gizmo를 사용하여 라인 테스트를 돌아볼 수 있는 클래스.
	/// </summary>
	public class GridLineSearchGizmos : GridLineSearch
	{
		public List<(Vector2 start, Vector2 goal)> searches = new List<(Vector2, Vector2)>();
		public List<Vector2> searchSub = new List<Vector2>();
		public List<Vector2> searchFloat = new List<Vector2>();
		public List<Vector2> searchInt = new List<Vector2>();

		public GridLineSearchGizmos(AstarGrid grid, AstarAlgorithm algorithm) : base(grid, algorithm)
		{
		}

		public override bool Search(Vector2Int start, Vector2Int goal)
		{
			searches.Add((start, goal));
			return base.Search(start, goal);
		}
		protected override bool IsPassSub(Vector2 pos)
		{
			searchSub.Add(pos);
			return base.IsPassSub(pos);
		}
		protected override bool IsPass(Vector2 pos)
		{
			searchFloat.Add(pos);
			return base.IsPass(pos);
		}
		protected override bool IsPass(Vector2Int pos)
		{
			// Integer checks are stored as Vector2 so that all the check lists share one type; a
			// float check is recorded again through its rounded integer checks.
			searchInt.Add(pos.ToV2());
			return base.IsPass(pos);
		}
		public void Clear()
		{
			searches.Clear();
			searchSub.Clear();
			searchFloat.Clear();
			searchInt.Clear();
		}
	}
}
