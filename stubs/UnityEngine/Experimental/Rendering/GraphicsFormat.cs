// Stand-in for UnityEngine.Experimental.Rendering: the texture formats of the graphics API.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0
    }
}
