/*
 * A click toggles the furniture's animations on top of the base click handling, and a long press
 * does nothing.
 */
using AlvoVel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltevel
{
    /// <summary>
    ///  マップ上にインスタンスされる家具の挙動を担うbehaviour
    /// </summary>
    public class FurnitureBehaviour : ItemBehaviour
    {
        private const string TAG = nameof(FurnitureBehaviour);

        /// <summary>
        /// OnClickのイベント
        /// </summary>
        /// <param name="eventData"></param>
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            PList<Animator> parts = this.GetComponentsInChildrenList<Animator>(true);
            if (parts.IsExists())
            {
                // The new state is the inverse of the first animator's "On", so every child
                // animator, inactive ones included, ends up in the same state. If reading throws,
                // isOn stays false and all of them are switched on. Each animator also gets the
                // "Active" trigger.
                bool isOn = false;
                try
                {
                    isOn = parts[0].GetBool("On");
                }catch {}

                foreach (var anim in parts)
                {
                    try
                    {
                        anim.SetBool("On", !isOn);
                    }catch {}

                    anim.SetTrigger("Active");
                }
            }

        }

        /// <summary>
        /// 長押しイベント
        /// </summary>
        public override void OnPointerLongClick() { }
    }
}
