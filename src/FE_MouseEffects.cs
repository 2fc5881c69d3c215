using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

/// <summary>
/// Scales the button up while the mouse hovers over it and back down when the mouse leaves. It does
/// nothing on mobile platforms.
/// </summary>
public class FE_MouseEffects : MonoBehaviour
{
    [SerializeField] private GameObject button;
    [SerializeField] [Tooltip("Scale button to this on mouse enter.")]
    private Vector3 scaleUp = new Vector3(1.05f, 1.05f, 1f);

    private Vector3 _originalScale;

    private bool _didEnable;

    private void OnEnable()
    {
        // The guard makes subscriptions happen only once. Otherwise each re-enable would add
        // another pair of hover handlers to the same button.
        if (_didEnable || button == null || Application.isMobilePlatform)
            return;
        
        // take note of what the scale of the button is so that we can reset it.
        _originalScale = button.transform.localScale;

        var btnComponent = button.GetComponent<Button>();

        if (btnComponent != null)
        {
            btnComponent.OnPointerEnterAsObservable() // If the mouse enters the button
                .TakeUntilDestroy(button) // Unsubscribe this event when the button is destroyed—equivalent to detaching a delegate
                .Where(_ => btnComponent.IsInteractable()) // If the button can be interacted with
                .Do(_ =>
                { // Do a tween action to make it look like we are "hovering" the mouse over it.
                    // The tween sets only x and y, so the z scale is left as it is.
                    iTween.ScaleTo(this.button, iTween.Hash("time", .3f, "x", scaleUp.x, "y", scaleUp.y));
                })
                .Subscribe(); // "Turn on" the observable that we just created so that it processes when any of these events happen

            btnComponent.OnPointerExitAsObservable() // If the mouse exits the button
                .TakeUntilDestroy(button) // Unsubscribe this event when the button is destroyed—equivalent to detaching a delegate
                .Where(_ => btnComponent.IsInteractable()) // If the button can be interacted with
                .Do(_ =>
                {
                    iTween.ScaleTo(this.button, iTween.Hash("time", .3f, "x", _originalScale.x, "y", _originalScale.y));
                })
                .Subscribe(); // "Turn on" the observable that we just created so that it processes when any of these events happen
        }

        _didEnable = true;
    }
}
