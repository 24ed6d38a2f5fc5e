/*
 * Line search whose events let outside code observe each search and veto individual cell checks.
 */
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
			// A begin handler returning false fails the check and skips the base test; no handler
			// counts as a pass. The end handler always runs and can also fail the check, and with
			// several subscribers only the last return value counts.
			var result = onBeginPassFloat?.Invoke(pos) != false && base.IsPass(pos);
			return onEndPassFloat?.Invoke(pos) != false && result;
		}
		protected override bool IsPass(Vector2Int pos)
		{
			var result = onBeginPass?.Invoke(pos) != false && base.IsPass(pos);
			return onEndPass?.Invoke(pos) != false && result;
		}
		protected override bool IsPassSub(Vector2 pos)
		{
			var lr = onBeginPassFloatSub?.Invoke(pos) != false && base.IsPassSub(pos);
			return onEndPassFloatSub?.Invoke(pos) != false && lr;
		}
	}
}
