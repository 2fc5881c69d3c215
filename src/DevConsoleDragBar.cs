/*
 * Turns pointer presses and releases on this UI element into calls of two callbacks, passing the
 * pointer's screen y; each Register call replaces the earlier callback, and the overrides skip
 * Selectable's own press handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DevConsoleDragBar : Selectable {
  public delegate void DragBarCallback(float y);

  private DragBarCallback dragBarPress;
  private DragBarCallback dragBarRelease;

  public void RegisterDragBarPress(DragBarCallback cb) {
    dragBarPress = cb;
  }

  public void RegisterDragBarRelease(DragBarCallback cb) {
    dragBarRelease = cb;
  }

  override public void OnPointerDown(PointerEventData eventData) {
    dragBarPress(eventData.position.y);
  }

  override public void OnPointerUp(PointerEventData eventData) {
    dragBarRelease(eventData.position.y);
  }
}
