/*
 * Forwards press and release positions on this button to the MobileDevConsole fetched from its
 * grandparent in Start, which handles dragging the button and tapping it to reopen the console.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MinimizedButton : Button {
  MobileDevConsole mobileDevConsole;

  protected override void Start() {
    mobileDevConsole = transform.parent.parent.GetComponent<MobileDevConsole>();
  }

  override public void OnPointerDown(PointerEventData eventData) {
    mobileDevConsole.OnMinimizedButtonDown(eventData.position.x, eventData.position.y);
  }

  override public void OnPointerUp(PointerEventData eventData) {
    mobileDevConsole.OnMinimizedButtonUp(eventData.position.x, eventData.position.y);
  }
}
