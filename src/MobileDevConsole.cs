/*
 * Shows a draggable floating button on its own canvas while the console is minimized.
 * MinimizedButton reports press and release here: press saves pointer and button positions, Update
 * moves the button with the pointer while held, and release reopens the console only if the press
 * never became a drag. Start registers with the DevConsole so that minimizing it shows the button
 * canvas again.
 */
using UnityEngine;
using UnityEngine.UI;

public class MobileDevConsole : MonoBehaviour {
  public bool startMinimized;
  public float minimizedButtonScale;
  public DevConsole devConsole;
  public RectTransform minimizeCanvasTransform;
  public RectTransform minimizeButtonTransform;
  Image minimizedButtonImage;

  bool buttonIsDown;
  /// <summary>
  /// Stays true from press until the button's target position moves more than half its scaled width
  /// away; after that, release no longer reopens the console.
  /// </summary>
  bool buttonShouldTriggerPress;
  float pointerDownPosY;
  float pointerDownPosX;
  float buttonDownPosY;
  float buttonDownPosX;

  public DevConsole GetDevConsole() {
    return devConsole;
  }

  public void OnMaximize() {
    devConsole.SetVisible(true);
  }

  public void OnMinimizedButtonDown(float x, float y) {
    // Darker grey while held; release restores the lighter grey.
    minimizedButtonImage.color = new Color(188.0f / 0xFF, 188.0f / 0xFF, 188.0f / 0xFF);
    buttonIsDown = true;
    buttonShouldTriggerPress = true;
    pointerDownPosY = y;
    pointerDownPosX = x;
    buttonDownPosY = minimizeButtonTransform.anchoredPosition.y;
    buttonDownPosX = minimizeButtonTransform.anchoredPosition.x;
  }

  public void OnMinimizedButtonUp(float x, float y) {
    minimizedButtonImage.color = new Color(246.0f / 0xFF, 246.0f / 0xFF, 246.0f / 0xFF);
    buttonIsDown = false;
    if (buttonShouldTriggerPress) {
      devConsole.SetVisible(true);
      minimizeCanvasTransform.gameObject.SetActive(false);
    }
  }

  private void OnDevConsoleMinimize() {
    minimizeCanvasTransform.gameObject.SetActive(true);
  }

  // Use this for initialization
  private void Start() {
    minimizedButtonImage = minimizeButtonTransform.GetComponent<Image>();
    minimizeButtonTransform.localScale = new Vector3(minimizedButtonScale, minimizedButtonScale, 1);
    devConsole.RegisterMinimizedCallback(OnDevConsoleMinimize);
    SetMinimized(startMinimized);
  }

  private float GetCanvasMousePosX(float x) {
    // Converts screen pixels to canvas units, e.g. x = 540 on a 2160-pixel-wide screen with a
    // 1080-wide canvas gives 270.
    return x / Screen.width * minimizeCanvasTransform.rect.width;
  }

  private float GetCanvasMousePosY(float y) {
    return y / Screen.height * minimizeCanvasTransform.rect.height;
  }

  public void SetMinimized(bool isMinimized) {
    if (isMinimized) {
      devConsole.SetVisible(false);
      minimizeCanvasTransform.gameObject.SetActive(true);
    } else {
      devConsole.SetVisible(true);
      minimizeCanvasTransform.gameObject.SetActive(false);
    }
  }

  // Update is called once per frame
  private void Update() {
    if (buttonIsDown) {
      // The position at press plus the pointer's travel since press, both in canvas units, so the
      // button keeps its offset under the finger.
      float buttonX = buttonDownPosX + (GetCanvasMousePosX(Input.mousePosition.x) - GetCanvasMousePosX(pointerDownPosX));
      float buttonY = buttonDownPosY + (GetCanvasMousePosY(Input.mousePosition.y) - GetCanvasMousePosY(pointerDownPosY));
      // the ends are inclusive
      // combining sizeDelta (measured in unscaled pixels) with the scale factor yields the absolute position in canvas space
      if (buttonX - minimizeButtonTransform.sizeDelta.x * minimizeButtonTransform.localScale.x < -minimizeCanvasTransform.rect.width) {
        // Keeps x between -(canvas width) + scaled button width and 0; e.g. canvas 1080 and a
        // 100-wide button at scale 1.5 allow -930 to 0. y is clamped the same way with heights.
        buttonX = -minimizeCanvasTransform.rect.width + minimizeButtonTransform.sizeDelta.x * minimizeButtonTransform.localScale.x;
      } else if (buttonX > 0) {
        buttonX = 0;
      }
      if (buttonY - minimizeButtonTransform.sizeDelta.y * minimizeButtonTransform.localScale.y < -minimizeCanvasTransform.rect.height) {
        buttonY = -minimizeCanvasTransform.rect.height + minimizeButtonTransform.sizeDelta.y * minimizeButtonTransform.localScale.y;
      } else if (buttonY > 0) {
        buttonY = 0;
      }

      Vector2 pos = new Vector2(buttonX, buttonY);
      if (buttonShouldTriggerPress) {
        // While still a possible tap the button stays put; once the target is over half the scaled
        // width away (75 units for 100 wide at scale 1.5) the press becomes a drag and the button
        // follows from the next frame.
        if ((pos - minimizeButtonTransform.anchoredPosition).magnitude > minimizeButtonTransform.sizeDelta.x * minimizeButtonTransform.localScale.x * 0.5f) {
          buttonShouldTriggerPress = false;
        }
      } else {
        minimizeButtonTransform.anchoredPosition = pos;
      }
    }
  }

  public void MakeInvisible(bool invisible) {
    if (invisible) {
      minimizeButtonTransform.GetComponent<CanvasGroup>().alpha = 0;
    } else
      minimizeButtonTransform.GetComponent<CanvasGroup>().alpha = 1;
  }
}
