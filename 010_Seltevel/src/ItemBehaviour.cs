/*
 * Base class for items shown on the map. It binds the object's transform to the item's position
 * and heading, and turns pointer input into stage moves, the context menu and a long-press
 * callback. A press starts a half-second check that is stopped by a release or a drag; if the
 * check runs out, OnPointerLongClick is called.
 */
using System.Collections;
using Seltevel.NetPack;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltevel
{
    /// <summary>
    ///  マップ上にインスタンスされるGameObjectを保持するクラス
    /// </summary>
    public class ItemBehaviour : SMonoBehaviour , IListExCondition<InstanceId>, IPointerClickHandler , IPointerDownHandler , IPointerUpHandler , IBeginDragHandler
    {
        private const string TAG = nameof(ItemBehaviour);
        private BehaviorSubject<int> sub;

        /// <summary>
        /// ItemDataクラスのインスタンス
        /// </summary>
        public virtual ItemInstance item { get; set; }


        protected virtual void Awake()
        {
            // Initializes the UniRx main-thread dispatcher, which ObserveOnMainThread in
            // AwakeAfter relies on.
            MainThreadDispatcher.Initialize();
        }

        private void OnDestroy()
        {
            // Clears the asset path only if the item still points at this object.
            if (item != null && item.UnityObject.Value == gameObject)
            {
                item.AssetPath.Value = null;
            }
        }

        public virtual void AwakeAfter()
        {
            // Expects item to be set before this is called. The current values are applied once,
            // then each later change is applied on the main thread until this object is destroyed.
            transform.position = ItemManager.ServerToWorldPosition(item.Pos.Value);
            transform.eulerAngles = item.Heading.Value.ToEulerAngles();
            
            item.Pos.ObserveOnMainThread().Subscribe(value =>
            {
                transform.position = ItemManager.ServerToWorldPosition(value);
            }).AddTo(this);

            item.Heading.ObserveOnMainThread().Subscribe(value => { transform.eulerAngles = value.ToEulerAngles(); }).AddTo(this);
        }

        public bool IsMatch(InstanceId key)
        {
            // Lets lists of these behaviours be searched by item Id; it returns false when no item
            // is set.
            return item != null && item.Id == key;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            StageController.main.Move(eventData, false);
            UIStageContextMenu.main.Show(this);
        }
        
        Coroutine coroutineLongClickCheck;

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            StageController.main.Move(eventData, true);
            
            RestartCoroutine(ref coroutineLongClickCheck , LongClickCheck());
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            StageController.main.Move(eventData, false);
            
            TryStopCoroutine(ref coroutineLongClickCheck);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            StageController.main.Move(eventData, true);

            TryStopCoroutine(ref coroutineLongClickCheck);
        }

        IEnumerator LongClickCheck()
        {
            yield return Waits.Wait(0.5f);
            
            OnPointerLongClick();

            coroutineLongClickCheck = null;
        }

        public virtual void OnPointerLongClick()
        {
        }
    }
}
