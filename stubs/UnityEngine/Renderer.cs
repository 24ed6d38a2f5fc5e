// Stand-in for UnityEngine's renderers and mesh filter: components that keep their state; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }
}
