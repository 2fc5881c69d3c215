/*
 * Keeps an Image's colour in step with a ColorPickerControl. Awake subscribes to the picker's
 * value changes and OnDestroy unsubscribes, so picker must be assigned before Awake runs.
 */
namespace UnityEngine.UI.Extensions.ColorPicker
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class ColorImage : MonoBehaviour
    {
        public ColorPickerControl picker;

        private Image image;

        private void Awake ()
        {
            this.image = GetComponent<Image>();
            this.picker.onValueChanged.AddListener(ColorChanged);
        }

        private void OnDestroy()
        {
            this.picker.onValueChanged.RemoveListener(ColorChanged);
        }

        private void ColorChanged (Color newColor)
        {
            this.image.color = newColor;
        }
    }
}
