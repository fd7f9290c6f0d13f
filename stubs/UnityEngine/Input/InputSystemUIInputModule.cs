// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (Input System package): plain, no pointer processing.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
