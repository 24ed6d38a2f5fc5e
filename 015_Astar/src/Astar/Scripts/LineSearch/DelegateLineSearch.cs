using System;
using UnityEngine;

namespace AlvoVel.Astar
{
	public class DelegateLineSearch : BaseLineSearch
	{
		public event Action onBegin;
		public event Action onEnd;
		public event Func<Vector2Int, bool> onBeginPass;
		public event Func<Vector2, bool> onBeginPassFloat;
		public event Func<Vector2, bool> onBeginPassFloatSub;
		public event Func<Vector2Int, bool> onEndPass;
		public event Func<Vector2, bool> onEndPassFloat;
		public event Func<Vector2, bool> onEndPassFloatSub;
		public override bool Search(Vector2Int start, Vector2Int goal)
		{
			onBegin?.Invoke();
			var result = base.Search(start, goal);
			onEnd?.Invoke();
			return result;
		}
		protected override bool IsPass(Vector2 pos)
		{
			onBeginPassFloat?.Invoke(pos);
			var result = base.IsPass(pos);
			onEndPassFloat?.Invoke(pos);
			return result;
		}
		protected override bool IsPass(Vector2Int pos)
		{
			onBeginPass?.Invoke(pos);
			var result = base.IsPass(pos);
			onEndPass?.Invoke(pos);
			return result;
		}
		protected override bool IsPassSub(Vector2 pos)
		{
			onBeginPassFloatSub?.Invoke(pos);
			var lr = base.IsPassSub(pos);
			onEndPassFloatSub?.Invoke(pos);
			return lr;
		}
	}
}
