/*
 * Turns what the agent's learning pass sees into extra path cost on its build grid.
 * OnBeginLearning wipes grid prices. OnStore zeroes each stored player cell and, when the matching
 * dynamic cell has a price, snapshots the map's obstacles there into a CellMeta. OnEndLearning
 * turns each snapshot that still holds obstacles into price faded by age, then adds registered
 * instance obstacles and older pass records, and may record a new pass. delegateFunc reads the
 * shared fields distancingPrice, currentCell and currentGrid, so callers set them before each use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace AlvoVel.Astar
{
	[RequireComponent(typeof(AstarAgent))]
	[DefaultExecutionOrder(100)]
	public class AstarAgentLearnPersonality : AstarAgentLearn
	{
		/// <summary>
		/// Sampled at dist / priceGridRadius, so time 0 is the priced cell and 1 is the edge of the
		/// spread radius.
		/// </summary>
		[Tooltip("장애물의 거리에 따른 비용차이. time 값이 거리.")]
		[SerializeField]
		private AnimationCurve priceForDistance;
		/// <summary>
		/// Sampled at the seconds since the snapshot divided by memoryDuration; Reset makes it fall
		/// from 1 to 0 across that span.
		/// </summary>
		[Tooltip("시간 경과에 따른 비용 감쇠.")]
		[SerializeField]
		private AnimationCurve priceForTime;

		[Header("Private")]
		[SerializeField]
		private float priceFactor = 1;
		[SerializeField]
		private int priceGridRadius = 10;
		[SerializeField]
		private int memoryDuration = 120;

		/// <summary>
		/// Obstacles whose layer bits overlap this mask spread price to nearby cells; all others
		/// add price only to their own cell. -1 selects every layer.
		/// </summary>
		[SerializeField]
		private LayerMask distanceLayer = -1;
		[SerializeField]
		private int metaLearnDistance = 10;

		[Header("Pass Pricing")]
		[SerializeField]
		private float passPrice = 10;
		[SerializeField]
		private float passRadius = 4;
		[SerializeField]
		private int passMaxRecords = 15;
		[SerializeField]
		private int passLazyLearning = 3;
		[SerializeField]
		private int passRecordDistance = 2;

		//선언.
		private List<CellMeta> metaList = new List<CellMeta>();
		private List<IAstarObstacle> instanceList = new List<IAstarObstacle>();
		/// <summary>
		/// Pass record: a DefaultObstacle plus the time it was written, used for linear fading.
		/// Equality is by reference.
		/// </summary>
		public class PassObstacle : DefaultObstacle, IEquatable<PassObstacle>
		{
			public float recordTime;

			public bool Equals(PassObstacle other)
			{
				return other == this;
			}
		}
		public class CellMeta
		{
			public float time;
			public AstarCell cell;
			public List<IAstarObstacle> obstacles = new List<IAstarObstacle>();
		}
		public class ObstacleMeta
		{
			public float time;
			public List<IAstarObstacle> obstacles = new List<IAstarObstacle>();
		}

		//변수
		private float distancingPrice;
		private AstarCell currentCell;
		private AstarGrid currentGrid;

		private Func<Vector2Int, bool, bool> delegateFunc;

		//Learning.
		public int PriceGridRadius { get => priceGridRadius; set => priceGridRadius = value; }
		public int MemoryDuration { get => memoryDuration; set => memoryDuration = value; }
		public LayerMask DistanceLayer { get => distanceLayer; set => distanceLayer = value; }
		public AnimationCurve PriceForDistance { get => priceForDistance; set => priceForDistance = value; }
		public AnimationCurve PriceForTime { get => priceForTime; set => priceForTime = value; }
		public float PriceFactor { get => priceFactor; set => priceFactor = value; }
		public int MetaLearnDistance { get => metaLearnDistance; set => metaLearnDistance = value; }

		//Event.
		[Serializable] public class ObstacleEvents : UnityEvent<IList<IAstarObstacle>> { }
		[Serializable] public class PersonalityEvents
		{
			public ObstacleEvents onSeeObstacle;
		}
		public PersonalityEvents personalityEvents;

		//Pass Pricing.
		private CircularList<PassObstacle> passRecords;
		private int monsterLayer;
		private Vector2Int recPos;

		protected override void Reset()
		{
			base.Reset();

			priceForDistance = AnimationCurve.EaseInOut(0, 1, 1, 0.1f);
			priceForTime = AnimationCurve.EaseInOut(0, 1, 1, 0);
		}
		protected override void Start()
		{
			monsterLayer = LayerMask.NameToLayer("monster");
			base.Start();
		}
		protected override void OnEnable()
		{
			base.OnEnable();
			if (passRecords == null || passRecords.Capacity != passMaxRecords)
			{
				passRecords = new CircularList<PassObstacle>(passMaxRecords);
			}
		}
		protected override void OnDisable()
		{
			BuildGrid?.Clear();
			metaList.Clear();
			instanceList.Clear();
			passRecords.Clear();
		}
		protected override void OnBeginLearning()
		{
			base.OnBeginLearning();
			//인식 델리게이트들을 회수해두고, 다시 설정함.
			 Agent.Init();

			// Prices are rebuilt from memory each cycle, so they are wiped here instead of
			// accumulating across cycles.
			BuildGrid.ClearPrice();
		}
		protected override void OnStore(AstarCell playerCell, AstarCell dynamicCell, bool isParentFailed)
		{
			base.OnStore(playerCell, dynamicCell, isParentFailed);
			//가치 저장.
			playerCell.Price = 0;
			if (dynamicCell.Price != 0)
			{
				CellMeta meta = playerCell.meta as CellMeta;
				if (meta == null)
				{
					playerCell.meta = meta = new CellMeta() { cell = playerCell };
					metaList.Add(meta);
				}
				//가치 재생성 시간 추가.
				float distanceToPoint = Vector3.Distance(transform.position, Agent.Map.GridToWorldPosition(playerCell.Position));
				// The found list is disposed when the block ends, so its items are copied into
				// meta.obstacles instead of being kept.
				using (var list = Agent.Map.FindObstacles(playerCell.Position)) //Obstacle List의 노드.
				{
					meta.time = Time.time;
					meta.obstacles.Clear();
					if (list.Count > 0)
					{
						meta.obstacles.AddRange(list);

						if (distanceToPoint < metaLearnDistance)
							personalityEvents?.onSeeObstacle?.Invoke(list);
					}
					else
					{
						playerCell.Block = dynamicCell.Block;
						playerCell.Blind = dynamicCell.Blind;
					}
				}
			}
			else if (playerCell.meta is CellMeta)
			{
				//만약 시야에 가치가 없더라도, Meta를 회수하지 않음.
				CellMeta meta = (CellMeta)playerCell.meta;
				// Keeps the CellMeta but empties it, so OnEndLearning skips this cell.
				meta.obstacles.Clear();
			}
		}
		protected override void OnEndLearning()
		{
			base.OnEndLearning();
			// Returns false for a missing or blocked cell; otherwise it adds distance-weighted
			// price. Example: dist 5 with radius 10 samples the curve at 0.5, where the Reset
			// default gives 0.55, so distancingPrice 20 adds about 11 after the int cast.
			if (delegateFunc == null) delegateFunc = (arg, isParentFailed) =>
			{
				try
				{
					AstarCell item = currentGrid.Get(arg);
					if (item == null || item.Block) return false;
					float dist = Vector2Int.Distance(arg, currentCell.Position);
					float price = priceForDistance.Evaluate(dist / priceGridRadius);
					item.Price += (int)(price * distancingPrice);
					return true;
				}
				catch (System.IndexOutOfRangeException)
				{
					SLog.Error(tag, $"Grid Don't Get {arg}");
					return false;
				}
			};

			//NOTE AstarCell을 거리에 따라 평가하여 메모리에 저장.

			currentGrid = BuildGrid;
			for (int i = 0; i < metaList.Count; i++)
			{
				//시간에 따른 Price Factor 증가/감소. & 거리에 따른 보간으로 경로 탐색 가치 조절.
				//auto price increase => 성능 이슈 등으로 배제된 상태.
				var item = metaList[i];
				if (item.obstacles.Count == 0) continue; // 장애물이 없으면 건너뜀.
				currentCell = item.cell;
				distancingPrice = 0;

				float tp = 0;
				for (int j = 0; j < item.obstacles.Count; j++)
				{
					// An override obstacle discards the totals from earlier obstacles in the list,
					// so only it and later ones count.
					if (item.obstacles[j].IsOverride)
					{
						distancingPrice = 0;
						tp = 0;
					}

					//레이어마스크 처리.
					if ((distanceLayer & item.obstacles[j].layer) != 0)
					{
						//거리학습.
						distancingPrice += item.obstacles[j].Price;
					}
					else
					{
						tp += item.obstacles[j].Price;
					}
				}
				// Example: memoryDuration 120 and a snapshot 60 s old sample the curve at 0.5; the
				// default curve gives 0.5, which halves both totals.
				float curTimeFactor = priceForTime.Evaluate((Time.time - item.time) / memoryDuration);
				distancingPrice *= curTimeFactor * priceFactor;
				tp *= curTimeFactor * priceFactor;
				currentCell.Price += (int)(tp + distancingPrice); //기존 학습과 다른 학습을 조합함.

				if (distancingPrice > 0)
				{
					SearchChainBuilder.LoopChain(currentCell.Position, priceGridRadius, 0, 360, delegateFunc);
				}
			}
			for (int i = 0; i < instanceList.Count; i++)
			{
				IAstarObstacle item = instanceList[i];
				if (item == null)
				{
					instanceList.RemoveAt(i--); continue;
				}
				SetupInstanceObstacle(item, true, 1);
			}
			int max = passRecords.Count - passLazyLearning;
			for (int i = 0; i < max; i++)
			{
				PassObstacle item = passRecords[i];
				// Linear fade: a record 30 s old with memoryDuration 120 gets 0.75, and at or past
				// 120 s it reaches 0.
				float factor = 1 - Mathf.Clamp01((Time.time - item.recordTime) / memoryDuration);
				SetupInstanceObstacle(item, false, factor);
			}

			if (passPrice > 0) //Pass Pricing.
			{
				var mapPos = Agent.GridMyPosition;
				if (Vector2Int.Distance(recPos, mapPos) >= passRecordDistance)
				{
					ApplyPassPricing();
					recPos = mapPos;
				}
			}
		}
		/// <summary>
		/// Trigger 등입니다. 혹은 통과사실을 기록하고 한동안 가격을 낮춥니다.
		/// </summary>
		private void SetupInstanceObstacle(IAstarObstacle item, bool ignoreSmallRadius, float priceFactor)
		{
			// Copies the obstacle's price into distancingPrice, then prices either its own cell
			// alone or a circle whose radius scales with its Range.
			if (item.Price * PriceFactor > 0)
			{
				distancingPrice = item.Price * priceFactor;
				float priceRadiusFactor = 1;
				if (item is DefaultObstacle g)
				{
					if (g.Range > 0 && g.Range != PriceGridRadius)
					{
						// Example: Range 4 with radius 10 gives 0.4 and actualRadius 4; a Range of
						// 0, or one equal to the radius, keeps 1.
						priceRadiusFactor = g.Range / PriceGridRadius;
					}
				}
				currentCell = currentGrid.Get(item.Position);
				int actualRadius = (int)(priceGridRadius * priceRadiusFactor);
				//Range가 너무 작으면 제외.
				if (ignoreSmallRadius ? priceRadiusFactor < 1 : priceRadiusFactor < 0.01f)
				{
					// Small range prices only the obstacle's cell, at distance 0. Instances count
					// as small whenever Range is below the radius; pass records count as small
					// only below 1% of it.
					delegateFunc.Invoke(item.Position, false);
				}
				else
				{
					if (currentCell != null)
					{
						SearchChainBuilder.LoopChain(currentCell.Position, actualRadius, 0, 360, delegateFunc);
					}
				}
			}
		}

		/// <summary>
		/// Override obstacles replace a cell's block, blind and tag; others can only set the flags,
		/// never clear them. Nested obstacle lists are walked recursively.
		/// </summary>
		private void ApplyBlocks(AstarGrid grid, IList<IAstarObstacle> list)
		{

			for (int i = 0; i < list.Count; i++)
			{
				IAstarObstacle item = list[i];
				if (list[i] is IAstarObstacleList obstacleList)
				{
					ApplyBlocks(grid, obstacleList);
				}
				else
				{
					currentCell = currentGrid.Get(item.Position);

					if (item.IsOverride) //Override 기능.
					{
						currentCell.Block = item.Block;
						currentCell.Blind = item.Blind;
						currentCell.Tag = item.Tag;
					}
					else
					{
						currentCell.Block |= item.Block;
						currentCell.Blind |= item.Blind;
					}
				}
			}
		}
		/// <summary>
		/// 일시적인 가치 추가.
		/// </summary>
		/// <param name="obstacle"></param>
		public void AddObstacle(DefaultObstacle obstacle)
		{
			instanceList.Add(obstacle);
		}
		public void RemoveObstacle(DefaultObstacle obstacle)
		{
			instanceList.Remove(obstacle);
		}
		private void ApplyPassPricing()
		{
			PassObstacle recs = null;
			// Until the buffer is full a new record is allocated; after that, PushAndGet hands
			// back an object to overwrite.
			if (passRecords.Count < passMaxRecords) //조각나 있지 않음.
			{
				recs = new PassObstacle();
				passRecords.Push(recs);
			}
			else
			{
				recs = passRecords.PushAndGet();
			}

			recs.Clear();
			recs.Position = position;
			recs.Price = (int)passPrice;
			recs.Range = passRadius;
			recs.recordTime = Time.time;
		}
	}
}
