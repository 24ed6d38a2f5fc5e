/*
 * Line search that passes a cell when the algorithm reports the grid's cell at that position as
 * see-through.
 */
using UnityEngine;

namespace AlvoVel.Astar
{
	public class GridLineSearchSeeThrough : BaseLineSearch
	{
		public AstarGrid grid;
		public AstarAlgorithm algorithm;

		public GridLineSearchSeeThrough(AstarGrid grid, AstarAlgorithm algorithm)
		{
			this.grid = grid;
			this.algorithm = algorithm;
		}
		protected override bool IsPass(Vector2Int pos)
		{

			var item = grid.Get(pos);
			return algorithm.IsSeeThrough(item);
		}
	}
}
