// Stand-in for Unity UI (UnityEngine.UI): the slider that the HUD shows progress on.
namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float maxValue = 1f;
        public float value;
    }
}
