// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI package).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
