/*
 * Turns pointer input on the stage into avatar movement: pointer down and drag send a pressed
 * move, pointer up a released move, and every pointer event hides the stage context menu. Page
 * changes call Move with no event, which stops the avatar.
 */
using AlvoVel;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltevel {
    public class StageController : SingletonBehaviour<StageController>,

    IDragHandler,
    IPointerDownHandler,
        IPointerUpHandler {
	private const string TAG = nameof(StageController); 

		public LayerMask moveRaycastMask = -1;
        public AssetReferenceGameObject touchEffect;

        void Start () {
            UIManager.main.navigator.OnChangingCurrentPage += OnChangingPage;
        }

        void OnChangingPage (PageNavigator navigator, BasePage bef, BasePage next) {
            Move (null, false);
        }

        public void Move (PointerEventData eventData, bool press) {
            // Nothing happens when there is no current avatar or it has no move behaviour.
            var c = ItemManager.main.CurrentAvatar?.GetBehaviour<ItemMoveBehaviour> ();
            if (c != null) {
                if (eventData != null) {
                    // The pointer ray is intersected with a horizontal plane through the avatar,
                    // so taps move it at its own height; the hit point is converted to server grid
                    // coordinates before MoveTo.
                    var p = eventData.pointerCurrentRaycast.screenPosition;
                    var ray = StageCamera.main.cam.ScreenPointToRay (p);
                    var plane = new Plane (Vector3.up, c.transform.position);
                    plane.Raycast (ray, out var f);
                    var pos = ray.GetPoint (f);

                    c.MoveTo (ItemManager.WorldToServerPosition (pos), press, true);
                } else {
                    c.MoveStop ();
                }
            }
        }

        public void OnPointerDown (PointerEventData eventData) {
            Move (eventData, true);
            UIStageContextMenu.main.Hide ();
        }

        public void OnPointerUp (PointerEventData eventData) {
            Move (eventData, false);
            UIStageContextMenu.main.Hide ();
        }
        public void OnDrag (PointerEventData eventData) {
            Move (eventData, true);
            UIStageContextMenu.main.Hide ();
        }

        public void TouchEffect (Vector3Int target) {
           // Grid coordinates are scaled back to world units, and the effect is parented under the
           // stage manager.
           touchEffect.InstantiateAsync((Vector3)target * ItemManager.ServerToWorldUnitFactor, Quaternion.identity, StageManager.main.transform);
        }
    }
}
