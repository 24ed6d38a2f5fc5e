// Stand-in for UnityEngine.Camera: camera components, Camera.main and the perspective projection; no image is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Draws nothing: the stand-in renders no image.</summary>
        public void Render() { }

        float PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>The point in pixels (z is the distance in front of the camera).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = PixelWidth / PixelHeight;
            return new Vector3((p.x / (p.z * TanHalfFov * aspect) + 1f) * 0.5f * PixelWidth, (p.y / (p.z * TanHalfFov) + 1f) * 0.5f * PixelHeight, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float aspect = PixelWidth / PixelHeight;
            var direction = new Vector3((position.x / PixelWidth * 2f - 1f) * TanHalfFov * aspect, (position.y / PixelHeight * 2f - 1f) * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }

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
