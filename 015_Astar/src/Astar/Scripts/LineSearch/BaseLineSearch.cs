using System;
using UnityEngine;

namespace AlvoVel.Astar
{
	/// <summary>
	/// 두 점 사이의 직선이 통과 가능한지 검사하는 클래스입니다.
	/// </summary>
	public abstract class BaseLineSearch
	{
		public bool UseValidFirst;
		public bool UseValidGoal;

		protected Vector2Int start;
		protected Vector2Int goal;
		protected Vector2Int delta;
		protected Vector2Int absDelta; //도착지 탐색에 사용.
		protected int deltaSqrLength;

		public bool UseAdvanceSearch = true;
		public virtual bool Search(Vector2Int start, Vector2Int goal)
		{
			this.start = start;
			this.goal = goal;
			delta = goal - start;
			absDelta = new Vector2Int(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
			deltaSqrLength = delta.sqrMagnitude;
			if (UseValidFirst && !IsPass(start)) return false;
			if (UseValidGoal && !IsPass(goal)) return false;

			if (UseAdvanceSearch)
			{
				// This branch handles straight lines and exact diagonals. Intermediate cells are
				// checked at whole steps, and start == goal gives no steps and returns true.
				if ((absDelta.x != 0 && absDelta.y != 0) == false || absDelta.x == absDelta.y)
				{
					int max = absDelta.Max();
					var n2 = delta.Normalize();
					// Adjacent cells check both endpoints regardless of UseValidFirst and
					// UseValidGoal.
					if (max == 1) //인접
					{
						return IsPass(start) && IsPass(goal);
					}
					for (int i = 1; i < max; i++) // 4방향의 경우, 약간 바로 옆에 근접할 수 있도록 함.
					{
						if (!IsPass(n2 * i + start)) return false;
					}
				}
				else
				{
					// Other slopes are walked one unit at a time along the longer axis.
					Vector2 vdelta = delta;
					Vector2 norm = vdelta.normalized;
					int max = absDelta.Max();
					int axisL = absDelta.x > absDelta.y ? 0 : 1;
					if (!AdvanceSearch(norm, max, axisL)) return false;

				}
			}
			else
			{
				//현재 진행중인 방법 : int 값을 증가하면서 검색합니다.
				Vector2 n2 = delta.ToV2().normalized;
				// Cells are checked at whole steps from 1 up to, but not including, the truncated
				// length, so the goal is not checked here.
				int dist = (int)delta.magnitude;
				Vector2Int prev = Vector2Int.zero;
				for (int i = 1, last = dist; i < last; i++)
				{
					Vector2Int cur = (n2 * i).ToV2RoundInt() + start;
					if (cur != prev)
					{
						if (!IsPass(cur)) return false;
					}
				}
			}
			return true;
		}
		private bool AdvanceSearch(Vector2 normDir, int max, int axis) //X => 0, y => 1.
		{
			// The step is scaled so the major axis advances by exactly 1. For example, delta (4,2)
			// gives space (1, 0.5).
			Vector2 space = normDir * Mathf.Abs(1f / normDir[axis]);
			Vector2 cur = Vector2.zero;
			for (int i = 0, last = max; i < last; i++)
			{
				if (i != 0) //0의 같은 경우, 위치 검사를 하는건이 의미가 없음. (시작 지점이므로)
				{
					if (!IsPass(cur + start)) return false;
				}
				Vector2 nextcur = cur + space;
				// At i == 0, cur is zero, and NextHalfPosition would divide by zero. A tenth of a
				// step gives the ray its direction.
				if (i == 0) //시작지점에서는 벡터가 생성되지 않는 문제 방지.
				{
					//최초의 칸은 1 1보장이라서 0.1이라도 상관 없음.
					cur = space * 0.1f; //전체 칸은 아니지만, 미세하게나마 비율에 맞추어 처리하게 됨.
				}

				// These are the points on the ray where x, then y, reaches the next .5 cell
				// border. For example, (0.1,0.05) on axis 0 gives (0.5,0.25).
				Vector2 hpos1 = NextHalfPosition(cur, 0);
				Vector2 hpos2 = NextHalfPosition(cur, 1);
				// When both borders are crossed at the same point (a corner), no extra check is
				// made. Otherwise, the midpoint of the two crossings is checked if it rounds to a
				// cell other than cur's.
				if ((hpos1 - hpos2).magnitude > epsilon)
				{
					Vector2 ch;
					if ((hpos1 - cur).magnitude > (hpos2 - cur).magnitude)
					{
						ch = (hpos1 - hpos2) * 0.5f + hpos2;
					}
					else
					{
						ch = (hpos2 - hpos1) * 0.5f + hpos1;
					}
					// Crossings past the goal are ignored.
					if (ch.sqrMagnitude < deltaSqrLength)
					{
						//반환.
						var cai = ch.ToV2RoundInt();
						if (cai != cur.ToV2RoundInt())
						{
							if (!IsPassSub(ch + start)) return false;
						}
					}
				}

				//거리를 늘임.
				cur = nextcur;
			}
			return true;
		}

		private const float epsilon = 0.000001f;
		private Vector2 NextHalfPosition(Vector2 pos, int axis) //axis 0 x, axis 1 y.
		{
			float resA = (Mathf.Abs(pos[axis]) + 0.5f) % 1f;
			if (pos[axis] > 0) resA = pos[axis] - resA + 1;
			else resA = pos[axis] + resA - 1;
			return pos * (resA / pos[axis]); // resA를 만들기 위한 X값을 작성함.
		}
		/// <summary>
		/// 소수점 서치를 하는 경우. 검사를 응용하는 클래스에서 구현합니다. 
		/// </summary>
		protected virtual bool IsPassSub(Vector2 pos) => IsPass(pos);
		/// <summary>
		/// Float 위치가 입력되었을 때, Int 위치를 구하여 검사합니다.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		protected virtual bool IsPass(Vector2 pos)
		{
			//하나는 0.5
			if ((pos.x + 0.5f) % 1 == 0)
			{
				return IsPass((pos - new Vector2(0.1f, 0)).ToV2RoundInt()) && IsPass((pos + new Vector2(0.1f, 0)).ToV2RoundInt());
			}
			else if ((pos.y + 0.5f) % 1 == 0)
			{
				return IsPass((pos - new Vector2(0, 0.1f)).ToV2RoundInt()) && IsPass((pos + new Vector2(0, 0.1f)).ToV2RoundInt());
			}
			else
			{
				return IsPass(pos.ToV2RoundInt());
			}
		}

		/// <summary>
		/// Every cell passes by default; subclasses supply the real test.
		/// </summary>
		protected virtual bool IsPass(Vector2Int pos) => true;
	}
}
