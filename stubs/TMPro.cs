// Stand-in for TextMeshPro (TMPro): a UI text with its colour.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public Color color;
    }
}
