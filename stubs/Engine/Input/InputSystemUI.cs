// Stand-in for Unity's Input System UnityEngine.InputSystem.UI namespace (imported by src, nothing used):
// the UI input module component type, with no behaviour.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
    }
}
