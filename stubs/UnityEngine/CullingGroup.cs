// Stand-in for UnityEngine.CullingGroup, which the program imports statically and does not use otherwise.
namespace UnityEngine
{
    public class CullingGroup
    {
    }
}
