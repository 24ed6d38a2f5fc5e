/*
 * Keeps the canvas's world camera set to CanvasToMainCameraDummy.main when there is one, otherwise
 * Camera.main, and rechecks every frame.
 */
using UnityEngine;

namespace AlvoVel {
	[RequireComponent(typeof(Canvas))]
	public class EventCameraIsMain : SMonoBehaviour {

		Canvas canvas;

		void OnEnable() {
			canvas = GetComponent<Canvas>();
			Update();
		}

		void Update() {
			Camera cam = CanvasToMainCameraDummy.main != null ? CanvasToMainCameraDummy.main : Camera.main;

			if (canvas.worldCamera != cam) {
				canvas.worldCamera = cam;
			}
		}
	}
}
