// Stand-in for UnityEngine.EventSystems.EventSystem: the component that sends pointer events (the host sends them here).
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
    }
}
