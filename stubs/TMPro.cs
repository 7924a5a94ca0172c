// Stand-in for TextMesh Pro's UI text (TMPro): it holds the text and renders nothing.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
