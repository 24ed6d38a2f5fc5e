/*
 * Parks the inventory object far away at (1000, 1000, 0) and deactivates it as soon as Unity wakes
 * it.
 */
using UnityEngine;

namespace Seltevel
{
    /// <summary>
    ///  インベントリーをインスタンスするbehaviour
    /// </summary>
    public class InventoryBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(InventoryBehaviour);


        protected override void Awake()
        {
            base.Awake();
            transform.position = new Vector3(1000, 1000);
            gameObject.SetActive(false);
        }
    }
}
