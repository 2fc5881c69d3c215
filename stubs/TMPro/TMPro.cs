// Stand-in for TextMesh Pro (TMPro): the UI text (keeping its text) and input field the game names; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A UI text graphic (colour, raycast and GetComponent as any Graphic) holding its text.</summary>
    public class TextMeshProUGUI : MaskableGraphic
    {
        [UnityEngine.SerializeField] protected string m_text = "";

        public string text { get { return m_text; } set { if (m_text != (value ?? "")) { m_text = value ?? ""; SetVerticesDirty(); SetLayoutDirty(); } } }
    }

    /// <summary>An input field.</summary>
    public class TMP_InputField : Selectable
    {
    }
}
