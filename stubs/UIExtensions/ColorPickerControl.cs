// Stand-in for Unity UI Extensions' ColorPickerControl: its colour-change event.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class ColorPickerControl : MonoBehaviour
    {
        [Serializable] public class ColorChangedEvent : UnityEvent<Color> { }

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();
    }
}
