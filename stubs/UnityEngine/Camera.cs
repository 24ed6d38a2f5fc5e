// Stand-in for UnityEngine.Camera: camera components and Camera.main; no image is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var root in EngineHost.Roots())
                    foreach (var camera in root.GetComponentsInChildren<Camera>())
                        if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }
    }
}
