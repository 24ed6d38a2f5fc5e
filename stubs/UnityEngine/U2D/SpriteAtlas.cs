// Stand-in for UnityEngine.U2D, which the program imports: a sprite atlas asset.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
