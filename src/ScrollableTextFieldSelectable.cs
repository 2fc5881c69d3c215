/*
 * Turns wheel scrolling in the linked ScrollableTextField on while the pointer is over this
 * element and off when it leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollableTextFieldSelectable : Selectable {
  public ScrollableTextField scrollableTextField;

  public override void OnPointerEnter(PointerEventData eventData) {
    scrollableTextField.SetScrollable(true);
  }

  public override void OnPointerExit(PointerEventData eventData) {
    scrollableTextField.SetScrollable(false);
  }
}
