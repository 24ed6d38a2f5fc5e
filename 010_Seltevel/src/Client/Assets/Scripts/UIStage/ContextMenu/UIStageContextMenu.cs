/*
 * Floating menu pinned to one selected stage item. Show accepts an item unless it is ground, tile
 * or avatar. LateUpdate keeps the panel at the item's screen position each frame and hides it once
 * UI selection moves outside this hierarchy. Paint and Pickup act on the current item, then hide
 * the menu.
 */
using System.Runtime.CompilerServices;
using Seltevel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltevel
{
    public class UIStageContextMenu : SingletonBehaviour<UIStageContextMenu>
    {
        const string TAG = "UIStageContextMenu";

        public GameObject ui;
        public Canvas uiCanvas;

        /// <summary>
        /// Null means the menu is hidden; LateUpdate does nothing while it is null.
        /// </summary>
        ItemBehaviour current;


        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // The menu starts hidden each time it is enabled.
            Hide();
        }

        private void LateUpdate()
        {
            if (current == null)
            {
                return;
            }
            

            // 선택된 항목 검사
            // 아닐 경우 창 닫기

            GameObject selected = EventSystem.current.currentSelectedGameObject;

            // A null selection keeps the menu open; only a selected object outside this hierarchy
            // closes it.
            if (selected != null && !IsParent(selected.transform))
            {
                Hide();
                return;
            }
            
            Reposition();
        }

        /// <summary>
        /// Walks up the parents from target; returns true if target is this transform or any of its
        /// descendants.
        /// </summary>
        bool IsParent(Transform target)
        {
            var transform = base.transform;
            while (target != null)
            {
                if (target == transform)
                {
                    return true;
                }
                target = target.parent;
            }
            return false;
        }

        public void Show(ItemBehaviour itemBehaviour)
        {
            if (itemBehaviour == null)
            {
                return;
            }

            // Reselecting the same item does nothing; any other item first closes the open menu,
            // even if that item is then rejected.
            if (current == itemBehaviour)
            {
                return;
            }
            Hide();

            ItemInstance item = itemBehaviour.item;

            if (item == null || item is GroundInstance || item is TileInstance || item is AvatarInstance)
            {
                return;
            }

            current = itemBehaviour;
            Reposition();

            ui.gameObject.SetActive(true);
        }

        private void Reposition()
        {
            Vector3 position;

            var col = current.GetComponent<Collider>();
            if (col != null)
            {
                position = col.bounds.center;
            }
            else
            {
                position = current.transform.position;
            }

            // The screen pixel coordinates are assigned to anchoredPosition unchanged.
            Vector3 posOnScreen = Camera.main.WorldToScreenPoint(position);

            ((RectTransform)ui.transform).anchoredPosition = posOnScreen;
        }

        public void Hide()
        {
            current = null;
            ui.gameObject.SetActive(false);
        }

        public void Paint()
        {
            if (current != null)
            {
                // Opens the paint page with the item Id as a query parameter and locks the canvas.
                UIManager.main.navigator.Go($"/Pages/Contents/Paint?item={current.item.Id}", EPageNavigationFlags.LockCanvas).ContinueLogException();
                Hide();
            }
        }

        public void Pickup()
        {
            if (current != null)
            {
                // The pickup request goes through StageManager.Send, which drops it when there is
                // no connection.
                StageManager.main.Send(C_ItemPickPacket.Take(current.item.Id));
                Hide();
            }
        }
    }
}
