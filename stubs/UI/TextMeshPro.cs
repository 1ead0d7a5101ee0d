// Stand-in for the Unity engine: TMPro text components (text, size and font material kept).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public Material fontSharedMaterial;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
