/*
 * Points a Canvas at a camera in screen-space-camera mode, in edit mode too; a camera marked by
 * the dummy component, shared through a static field, wins over Camera.main.
 */
using UnityEngine;

namespace AlvoVel
{
    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    public class CanvasToMainCamera : SMonoBehaviour
    {
        Canvas canvas;
        void OnEnable()
        {
            canvas = GetComponent<Canvas>();
        }
        void Start()
        {
            // Assigns the camera before the first frame.
            Update();
        }
        void Update()
        {
            Camera camera = CanvasToMainCameraDummy.main != null ? CanvasToMainCameraDummy.main : Camera.main;
            // Reassigns only when the camera differs.
            if (canvas.worldCamera != camera)
            {
                canvas.renderMode = RenderMode.ScreenSpaceCamera;
                canvas.worldCamera = camera;
            }
        }
    }
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class CanvasToMainCameraDummy : SMonoBehaviour
    {
        public static Camera main;
        void OnEnable()
        {
            main = GetComponent<Camera>();
        }
        void OnDisable()
        {
            // Clears the field only if this camera still holds it, so a newer dummy stays
            // registered.
            if (main == GetComponent<Camera>())
                main = null;
        }
    }
}
