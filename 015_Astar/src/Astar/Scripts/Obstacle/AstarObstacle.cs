/*
 * Registers a grid obstacle with the AstarMap while its GameObject is enabled. OnEnable calls
 * Init, which resolves the map, builds a pooled DefaultObstacle from the serialized fields through
 * GetObstacle and ApplyObstacle, and adds it to the map; with isDynamicStatic it registers the
 * Collider instead. OnDisable calls Dispose, which removes the obstacle from the map and hands
 * pooled objects back. The static UseUpdate switch turns all of this off for every instance at
 * once.
 */
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

namespace AlvoVel.Astar
{
    [Preserve]
    public class AstarObstacle : SMonoBehaviour
    {
        private const string TAG = nameof(AstarObstacle);

        //Base values.
        [SerializeField]
        private int price;
        [SerializeField]
        private bool block = false;
        [SerializeField]
        private bool blind = false;

        [SerializeField]
        private bool isOverride = false;
        /// <summary>
        /// When set, Init registers the Collider and never adds the built obstacle to the map,
        /// though Dispose still removes and releases it.
        /// </summary>
        [SerializeField]
        protected bool isDynamicStatic = false;

        /// <summary>
        /// Local offset that TransformPoint turns into world space and the map then turns into a
        /// grid cell.
        /// </summary>
        [SerializeField, FormerlySerializedAs("offset")]
        private Vector2 center;

        //Additional values.
        [SerializeField]
        private string m_tag;
        [SerializeField]
        private int m_priority;

        //최초로 쥐어지는 장애물은 새로 생성함.
        private AstarMap map;
        protected IAstarObstacle obstacle;

        public virtual int Price { get => price; set => price = value; }
        public virtual bool Block { get => block; set => block = value; }
        public virtual bool Blind { get => blind; set => blind = value; }
        public Vector2 Center { get => center; set => center = value; }
		/// <summary>
		/// A blank or whitespace-only tag reads as null.
		/// </summary>
		public string Tag { get => string.IsNullOrWhiteSpace(m_tag) ? null : m_tag; set => m_tag = value; }
        public int Priority { get => m_priority; set => m_priority = value; }
        public AstarMap Map
        {
            get
            {
                // Looked up only while null; Init clears the cache, so every enable looks the map
                // up again.
                if (map == null)
                {
                    AstarMap.TakeMap(gameObject, ref map);
                }
                return map;
            }
        }

        public static bool UseUpdate = true; //대형 맵용. Update가 성능 소모를 크게 함. 업데이트하지 않는 옵션 필요.
        protected virtual void OnEnable()
        {
            if (!UseUpdate) return;
            Init();
        }
        protected virtual void OnDisable()
        {
            if (!UseUpdate) return;
            Dispose();
        }

        protected virtual void Init()
        {
            if (!UseUpdate) return;
            map = null;
            if (Map != null)
            {
                obstacle = GetObstacle();
                if (isDynamicStatic)
                {
                    Collider c = GetComponent<Collider>();
                    if (c)
                    {
                        Map.AddDynamicStatic(c);
                    }
                    else
                    {
                        // Without a Collider nothing is registered, but the built obstacle is
                        // still held.
                        SLog.ErrorCtx(gameObject, TAG, "DynamicStatic is must have Collider component.");
                    }
                }
                else
                {
                    Map.AddObstacle(obstacle);
                }
            }
        }
        public void Dispose() => Dispose(ref obstacle);
        /// <summary>
        /// Removes the obstacle from the map, returns list children that are DefaultObstacle to the
        /// pool and empties the list, then releases the obstacle itself unless it is a link.
        /// Setting the reference to null makes a second call do nothing.
        /// </summary>
        public virtual void Dispose(ref IAstarObstacle obstacle)
        {
            if (!UseUpdate) return;
            if (obstacle != null && Map != null)
            {
                Map.RemoveObstacle(obstacle);
            }
            if (obstacle is IAstarObstacleList x)
            {
                for (int i = 0; i < x.Count; i++)
                {
                    if (x[i] is DefaultObstacle p)
                    {
                        DefaultObstacle.Release(p);
                    }
                }
                x.Clear();
            }
            if (obstacle is DefaultObstacle c && !(c is IAstarObstacleLink)) DefaultObstacle.Release(c);
            obstacle = null;
        }

        public virtual IAstarObstacle GetObstacle()
        {
            if (!UseUpdate) return null; //이슈에 걸우므로.
            var obj = DefaultObstacle.Take();
            obj.Range = 0;
            ApplyObstacle(obj);
            return obj;
        }
        /// <summary>
        /// 컴포넌트의 State를 이용하여 Obstacle 객체를 초기화합니다.<br/>
        /// 컴포넌트의 Update 내부에서 초기화하려고 사용합니다.<br/>
        /// 횟수를 줄이기 위해서, Default Obstacle에 특화되어 있으며, 그 이외의 확장시에는 해당 코드를 오버라이드하여 초기화합니다.
        /// </summary>
        protected virtual void ApplyObstacle(IAstarObstacle iob, GameObject go = null)
        {
            if (!UseUpdate) return;
            if (go == null) go = gameObject;
            iob.Price = price;
            iob.gameObject = go;
            // Stored as a single-bit mask so that it can be tested with & against a LayerMask.
            iob.layer = 1 << go.layer;
            iob.Blind = Blind;
            iob.Block = Block;
            iob.IsOverride = isOverride;
            iob.Tag = Tag;
            iob.Priority = Priority;
            iob.IsWarning = false;
            var map = Map;
            // Without a map, Position keeps whatever value the object already had.
            if (map != null)
            {
                //NOTE offset 적용.
                iob.Position = map.WorldToGridPosition(go.transform.TransformPoint(Center));
            }
        }

    }
}
