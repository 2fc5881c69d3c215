// Stand-in for Unity UI Extensions' ColorPickerControl: holds the picked colour and reports each change.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class ColorPickerControl : MonoBehaviour
    {
        [Serializable] public class ColorChangedEvent : UnityEvent<Color> { }

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();
        Color m_Color = Color.white;

        public Color CurrentColor
        {
            get { return m_Color; }
            set { if (m_Color == value) return; m_Color = value; onValueChanged.Invoke(value); }
        }
    }
}
