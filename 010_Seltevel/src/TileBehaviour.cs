using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    ///  マップ上にインスタンスされるタイル
    /// </summary>
    public class TileBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(TileBehaviour);

        /// <summary>
        /// Overrides the base to skip placement and subscriptions; GroundBehaviour positions tiles
        /// itself.
        /// </summary>
        public override void AwakeAfter()
        {
        }

        /// <summary>
        /// Does nothing when the item is not a TileInstance.
        /// </summary>
        public void ReleasePool()
        {
            var tile = item as TileInstance;
            if (tile != null)
            {
                tile.ReleasePool(this);
            }
        }
    }
}
