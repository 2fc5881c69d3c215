/*
 * Keeps a scrolling log in which only entries overlapping the visible window get their own Text
 * objects. AddTextEntry measures each entry with the logEntry template and stacks it below the
 * previous one, in a space where the stack top starts at 0 and y goes negative; entriesTop and
 * entriesBottom bound the stack and viewOrigin is the window's bottom edge. Redraw, the scrollbar
 * handler and wheel handling in Update shift the log layer by -viewOrigin, and Redraw and
 * scrollbar changes create or destroy objects through DestroyOrInstantiateEntry. While viewLocked
 * is set the view follows the newest entry.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;

public class ScrollableTextFieldEntry {
  public RectTransform gobTransform;
  public ContentSizeFitter gobFitter;
  public Text gobText;
  public RectTransform tagTransform;
  public ContentSizeFitter tagFitter;
  public Text tagText;
  public string text;
  public string tag;
  /// <summary>
  /// Bottom edge of the entry in log-layer space, so later entries have ever more negative y.
  /// </summary>
  public float y;
  public float height;
  public int lineCount;
  public Color tagColor;
  public Color textColor;
}

public class ScrollableTextField : MonoBehaviour {
  public delegate void InitializedCallback();

  public Font font;
  public float fontSize;
  public GameObject logEntry;
  public GameObject logLayer;
  public int lineLimit;
  public GameObject scrollbar;
  public Color defaultTextColor;

  private InitializedCallback initializedCallback;

  private Scrollbar scrollbarScript;
  private RectTransform scrollbarTransform;
  private RectTransform handleTransform;
  private RectTransform rectTransform;
  private RectTransform logLayerTransform;
  private RectTransform logEntryTransform;
  private Text logEntryText;
  private ContentSizeFitter logEntryFitter;

  private Font fontOverride;
  private float fontSizeOverride;
  private Color textColorOverride;
  private bool fontOverrideEnabled;

  private bool isScrollable;

  /// <summary>
  /// Every retained entry, oldest first; an entry gets live objects only from
  /// DestroyOrInstantiateEntry.
  /// </summary>
  private Queue<ScrollableTextFieldEntry> entries;
  private List<ScrollableTextFieldEntry> instantiatedEntries;

  /// <summary>
  /// Bounds of the stacked entries; entriesTop drops below 0 as the oldest entries are trimmed,
  /// until a full Redraw rebases it to 0.
  /// </summary>
  private float entriesTop;
  private float entriesBottom;

  private int lineCount;

  private float heightOfOneLine;
  /// <summary>
  /// Bottom edge of the visible window; the window spans viewOrigin to viewOrigin plus the panel
  /// height.
  /// </summary>
  private float viewOrigin;
  private bool viewLocked;
  private float lastPanelHeight;

  private bool initQueued;

  private float handleMinAbsoluteSize;
  private const float handleMinMultiplier = 1.5f;

  private const float scrollbarLockThreshold = 0.01f;

  public void RegisterInitializedCallback(InitializedCallback cb) {
    initializedCallback = cb;
  }

  public void AddTextEntry(string text) {
    AddTextEntry(null, text, defaultTextColor, defaultTextColor);
  }

  public void AddTextEntry(string tag, string text) {
    AddTextEntry(tag, text, defaultTextColor, defaultTextColor);
  }

  public void AddTextEntry(string tag, string text, Color tagColor, Color textColor) {
    if (text == null) {
      return;
    }
    string textFormatted;
    if (tag != null) {
      textFormatted = string.Empty;
      // Pads with tag length plus 3 non-breaking spaces so the text starts right of the separately
      // drawn tag; e.g. tag "net" gives 6 spaces.
      for (int i = 0; i < tag.Length + 3; ++i) { // [tag] text:, assume the : is one character at least wide
        textFormatted += "\xA0"; // non-breaking space character for the Text field
      }
      textFormatted += text;
    } else {
      textFormatted = text;
    }
    // The template is filled, fitted and read for the entry's height, then emptied; the entry gets
    // no Text object here.
    logEntryText.text = textFormatted;
    logEntryFitter.SetLayoutVertical();
    logEntryText.text = null;

    ScrollableTextFieldEntry entry = new ScrollableTextFieldEntry();
    entry.text = textFormatted;
    if (tag != null) {
      entry.tag = "[" + tag + "]";
    } else {
      entry.tag = null;
    }
    entry.tagColor = tagColor;
    entry.textColor = textColor;
    entry.height = logEntryTransform.sizeDelta.y;
    // Placed directly below the stack; e.g. bottom -40 and height 60 give y = -100, which becomes
    // the new bottom.
    entry.y = entriesBottom - entry.height;
    entry.lineCount = GetEntryLineCount(entry.height);
    entry.gobTransform = null;
    entry.gobFitter = null;
    entry.gobText = null;
    entry.tagText = null;
    entry.tagTransform = null;
    entry.tagFitter = null;

    entries.Enqueue(entry);
    lineCount += entry.lineCount;

    // it's fine to be bigger than the panel height, but we must also remember to lock the view as well when the view moves itself down
    if (!viewLocked) {
      // An unlocked view locks if the new entry crosses its bottom edge; a locked view moves its
      // bottom down to the new entry.
      if (entriesBottom >= viewOrigin && entriesBottom - entry.height < viewOrigin) {
        viewLocked = true;
      }
    } else {
      viewOrigin = entriesBottom - entry.height;
    }
    entriesBottom -= entry.height;

    if (lineLimit > 0) {
      while (lineCount > lineLimit) {
        // Oldest entries are dropped until the total fits lineLimit; the stack top moves down by
        // each removed height.
        ScrollableTextFieldEntry firstEntry = entries.Dequeue();
        if (firstEntry.gobTransform) {
          Destroy(firstEntry.gobTransform.gameObject);
          if (firstEntry.tagTransform != null) {
            Destroy(firstEntry.tagTransform.gameObject);
          }
        }
        entriesTop -= firstEntry.height;
        lineCount -= firstEntry.lineCount;
      }
    }
  }

  public void ClearAllEntries() {
    foreach (ScrollableTextFieldEntry entry in instantiatedEntries) {
      Destroy(entry.gobTransform.gameObject);
      if (entry.tagTransform != null) {
        Destroy(entry.tagTransform.gameObject);
      }
    }
    instantiatedEntries.Clear();
    entries.Clear();
    Reset();
  }

  public string GetAllText() {
    StringBuilder builder = new StringBuilder();
    foreach (ScrollableTextFieldEntry entry in entries) {
      if (entry.tag != null) {
        builder.Append(entry.tag + " ");
        // entry.tag is the bracketed tag, two characters longer than the tag, so skipping its
        // length plus 1 removes exactly the padding; e.g. "[net]" skips 6 spaces.
        builder.AppendLine(entry.text.Substring(entry.tag.Length + 1));
      } else {
        builder.AppendLine(entry.text);
      }
    }
    return builder.ToString();
  }

  /// <summary>
  /// justTranslate keeps measured heights and only repositions the view after a panel height
  /// change; false remeasures every entry at the current width and font size.
  /// </summary>
  public void Redraw(bool justTranslate) {
    instantiatedEntries.Clear();
    if (rectTransform.sizeDelta.y <= 0) {
      // no point in doing anything if the size is 0
      return;
    }
    // Once trimming pushes entriesTop below twice the panel height, a full rebuild is forced to
    // rebase coordinates.
    if (entriesTop < -rectTransform.sizeDelta.y * 2) {
      // our view is longer than twice the height of the screen which isn't a valid case
      justTranslate = false;
    }
    // our entry height changes when the width changes
    // we need to adjust the model as well
    if (!justTranslate) {
      logEntryTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, logEntryTransform.sizeDelta.y);
      // One line's height is measured again at the current font size, the size the entries are
      // laid out at below.
      logEntryText.fontSize = (int)fontSize;
      logEntryFitter.SetLayoutVertical();
      heightOfOneLine = logEntryTransform.sizeDelta.y;
      viewOrigin -= entriesTop;
      entriesTop = 0;
      float viewTop = (viewOrigin + rectTransform.sizeDelta.y);
      float lastEntryY = 0;
      foreach (ScrollableTextFieldEntry entry in entries) {
        RectTransform entryTransform;
        Text entryText;
        ContentSizeFitter entryFitter;

        // Entries without a live object are measured with the template, which also leaves their
        // text in it for cloning by DestroyOrInstantiateEntry.
        if (entry.gobTransform == null) {
          entryTransform = logEntryTransform;
          entryText = logEntryText;
          entryFitter = logEntryFitter;

          entryText.text = entry.text;
        } else {
          entryTransform = entry.gobTransform;
          entryTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, entryTransform.sizeDelta.y);
          entryText = entry.gobText;
          entryFitter = entry.gobFitter;
        }

        entryText.fontSize = (int)fontSize;
        entryFitter.SetLayoutVertical();
        // These steps keep the top fixed while the height changes, then move the entry so its top
        // meets the previous entry's bottom, stacking entries downward from 0 without gaps.
        entry.y += entry.height - entryTransform.sizeDelta.y;
        entry.height = entryTransform.sizeDelta.y;
        entry.y += lastEntryY - (entry.y + entry.height);
        int entryLineCount = entry.lineCount;
        entry.lineCount = GetEntryLineCount(entry.height);
        lineCount += entry.lineCount - entryLineCount;
        lastEntryY = entry.y;
        entriesBottom = entry.y; // we don't want to use our constant value here since we are rebuilding our view top-down entirely in this method
        if (entry.gobTransform) {
          entry.gobTransform.anchoredPosition = new Vector2(entry.gobTransform.anchoredPosition.x, entry.y);
          if (entry.tag != null) {
            entry.tagTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, entry.tagTransform.sizeDelta.y);
            entry.tagText.fontSize = (int)fontSize;
            entry.tagFitter.SetLayoutVertical();
            entry.tagTransform.anchoredPosition = new Vector2(entry.tagTransform.anchoredPosition.x, entry.y + entry.height - entry.tagTransform.sizeDelta.y);
          }
        }
        DestroyOrInstantiateEntry(entry, viewTop);
      }
    } else {
      // Keeps the view's top edge fixed when the panel resizes; e.g. growing from 300 to 400
      // lowers viewOrigin by 100.
      viewOrigin -= rectTransform.sizeDelta.y - lastPanelHeight;
      float viewTop = (viewOrigin + rectTransform.sizeDelta.y);
      foreach (ScrollableTextFieldEntry entry in entries) {
        // Instantiate clones the template, so it must hold this entry's text before
        // DestroyOrInstantiateEntry may create an object.
        logEntryText.text = entry.text;
        DestroyOrInstantiateEntry(entry, viewTop);
      }
    }
    if (viewOrigin + rectTransform.sizeDelta.y > entriesTop) {
      viewOrigin -= (viewOrigin + rectTransform.sizeDelta.y) - entriesTop;
    }

    // Relocks when the view is within a tenth of a line of the bottom and the scrollbar sits near
    // 0.
    if (viewOrigin + 0.1 * heightOfOneLine > entriesBottom && scrollbarScript.value < scrollbarLockThreshold) {
      viewLocked = true;
    }

    logEntryText.text = string.Empty;
    logEntryText.fontSize = (int)fontSize;
    logEntryFitter.SetLayoutVertical();

    if (viewLocked) {
      viewOrigin = entriesBottom;
    }

    logLayerTransform.anchoredPosition = new Vector2(0, -viewOrigin);
    lastPanelHeight = rectTransform.sizeDelta.y;
    UpdateScrollbar();
  }

  public void OnScrollbarValueChange() {
    // Maps value 0 to the stack bottom and 1 to where the view top reaches entriesTop; e.g. top 0,
    // bottom -1000, panel 300 and value 0.5 give -650.
    viewOrigin = scrollbarScript.value * (entriesTop - rectTransform.sizeDelta.y - entriesBottom) + entriesBottom;
    // Any change while locked unlocks; an unlocked view locks once the value falls below the
    // threshold.
    if (!viewLocked) {
      if (scrollbarScript.value < scrollbarLockThreshold) {
        viewLocked = true;
      }
    } else {
      viewLocked = false;
    }
    ViewUpdateByScrolling();
  }

  private void ViewUpdateByScrolling() {
    instantiatedEntries.Clear();
    logLayerTransform.anchoredPosition = new Vector2(0, -viewOrigin);
    float viewTop = (viewOrigin + rectTransform.sizeDelta.y);
    foreach (ScrollableTextFieldEntry entry in entries) {
      logEntryText.text = entry.text;
      DestroyOrInstantiateEntry(entry, viewTop);
    }

    logEntryText.text = string.Empty;
    logEntryText.fontSize = (int)fontSize;
    logEntryFitter.SetLayoutVertical();
  }

  private void UpdateScrollbar() {
    // Hidden when the whole stack fits in the view or the panel is not taller than the scrollbar.
    if (viewOrigin <= entriesBottom && viewOrigin + rectTransform.sizeDelta.y >= entriesTop || rectTransform.sizeDelta.y <= scrollbarTransform.sizeDelta.y) {
      scrollbar.SetActive(false);
    } else {
      scrollbar.SetActive(true);
      float size = rectTransform.sizeDelta.y / (entriesTop - entriesBottom);
      scrollbarScript.size = 1;
      // Rebuilding at size 1 gives the full-length handle width used below.
      scrollbarScript.Rebuild(CanvasUpdate.Layout);
      // mathematically it's -handleMinMultiplier, but because handle circles, it gets a little more complicated
      // i.e. (scrollbarWidth - handleAbsoluteSize) * size + handleAbsoluteSize >= scrollbarWidth * handleMinMultiplier
      // solve for size, it's fine if logic disagrees with us
      if ((handleTransform.rect.width - handleMinAbsoluteSize) * size + handleMinAbsoluteSize < handleTransform.rect.height * handleMinMultiplier) {
        // Handle length runs linearly from its minimum at size 0 to full width at 1; below 1.5
        // handle heights, size is raised to match. E.g. full 300, minimum 20, height 20: size 0.02
        // gives 25.6, so size becomes 10/280.
        scrollbarScript.size = (handleTransform.rect.height * handleMinMultiplier - handleMinAbsoluteSize) / (handleTransform.rect.width - handleMinAbsoluteSize);
      } else {
        scrollbarScript.size = size;
      }
      scrollbarScript.value = (viewOrigin - entriesBottom) / (entriesTop - rectTransform.sizeDelta.y - entriesBottom);
    }
  }

  private void DestroyOrInstantiateEntry(ScrollableTextFieldEntry entry, float viewTop) {
    // An entry counts as visible if any part overlaps viewOrigin to viewTop; entries fully outside
    // lose their objects.
    if (entry.y > viewTop || entry.y + entry.height < viewOrigin) {
      if (entry.gobTransform) {
        Destroy(entry.gobTransform.gameObject);
        entry.gobTransform = null;
        if (entry.tagTransform != null) {
          Destroy(entry.tagTransform.gameObject);
          entry.tagTransform = null;
        }
      }
    } else {
      if (entry.gobTransform == null) {

        // The clone carries the template's current text and font size, which callers set
        // beforehand.
        GameObject gob = Instantiate<GameObject>(logEntry);
        entry.gobTransform = gob.GetComponent<RectTransform>();
        entry.gobText = gob.GetComponent<Text>();
        entry.gobFitter = gob.GetComponent<ContentSizeFitter>();

        gob.transform.SetParent(logLayer.transform);
        entry.gobTransform.anchoredPosition = new Vector2(0, entry.y);
        entry.gobTransform.localScale = new Vector3(1, 1, 1);
        entry.gobTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, entry.gobTransform.sizeDelta.y);
        entry.gobFitter.SetLayoutVertical();
        entry.gobText.color = entry.textColor;

        if (entry.tag != null) {
          GameObject tag = Instantiate<GameObject>(logEntry);
          entry.tagTransform = tag.GetComponent<RectTransform>();
          entry.tagText = tag.GetComponent<Text>();
          entry.tagFitter = tag.GetComponent<ContentSizeFitter>();

          tag.transform.SetParent(logLayer.transform);
          entry.tagTransform.localScale = new Vector3(1, 1, 1);
          entry.tagText.text = entry.tag;
          entry.tagTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, entry.tagTransform.sizeDelta.y);

          entry.tagFitter.SetLayoutVertical();
          // Aligned to the entry's top so the bracketed tag sits over the padding spaces.
          entry.tagTransform.anchoredPosition = new Vector2(0, entry.y + entry.height - entry.tagTransform.sizeDelta.y);
          entry.tagText.color = entry.tagColor;
        }
      }
      instantiatedEntries.Add(entry);
    }
  }

  private int GetEntryLineCount(float height) {
    return (int)((height + heightOfOneLine * 0.1) / heightOfOneLine);
  }

  public void enableFontOverride(Font overrideFont, float overrideFontSize, Color overrideTextColor) {
    fontOverrideEnabled = true;
    fontOverride = overrideFont;
    fontSizeOverride = overrideFontSize;
    textColorOverride = overrideTextColor;
  }

  public void SetScrollable(bool isScrollable) {
    this.isScrollable = isScrollable;
  }

  private void Reset() {
    entriesTop = 0;
    entriesBottom = 0;
    viewOrigin = -rectTransform.sizeDelta.y;
    lineCount = 0;
    viewLocked = false;
  }

  // Use this for initialization
  private void Awake() {
    entries = new Queue<ScrollableTextFieldEntry>();
    instantiatedEntries = new List<ScrollableTextFieldEntry>();
    rectTransform = GetComponent<RectTransform>();

    Reset();

    logLayerTransform = logLayer.GetComponent<RectTransform>();
    logEntryTransform = logEntry.GetComponent<RectTransform>();
    logEntryText = logEntry.GetComponent<Text>();
    logEntryFitter = logEntry.GetComponent<ContentSizeFitter>();
    scrollbarScript = scrollbar.GetComponent<Scrollbar>();
    scrollbarTransform = scrollbar.GetComponent<RectTransform>();
    handleTransform = scrollbarTransform.GetChild(0).GetChild(0).GetComponent<RectTransform>();

    Redraw(true);
  }

  void Start() {
    lastPanelHeight = rectTransform.sizeDelta.y;

    viewOrigin = -rectTransform.sizeDelta.y;
    logEntryText.fontSize = (int)fontSize;
    logEntryText.font = font;
    logEntryText.color = defaultTextColor;
    logEntryFitter.SetLayoutVertical();
    // One line's height is measured from the template while it holds no text, after the font is
    // applied.
    heightOfOneLine = logEntryTransform.sizeDelta.y;

    scrollbarScript.size = 0;
    scrollbarScript.Rebuild(CanvasUpdate.Layout);
    // Handle width at size 0 is the minimum length UpdateScrollbar keeps.
    handleMinAbsoluteSize = handleTransform.rect.width;
    UpdateScrollbar();

    // With a font override pending, the callback waits until Update has applied it.
    if (!fontOverrideEnabled && initializedCallback != null) {
      initializedCallback();
      initializedCallback = null;
    }
  }

  void Update() {
    // Applies a pending override once, then remeasures one line's height so line counts and scroll
    // steps use the new font.
    if (fontOverrideEnabled) {
      font = fontOverride;
      fontSize = fontSizeOverride;
      defaultTextColor = textColorOverride;
      fontOverride = null;

      logEntryText.fontSize = (int)fontSize;
      logEntryText.font = font;
      logEntryFitter.SetLayoutVertical();
      heightOfOneLine = logEntryTransform.sizeDelta.y;

      fontOverrideEnabled = false;
    }

    if (initializedCallback != null) {
      initializedCallback();
      initializedCallback = null;
    }

    if (isScrollable) {
      // Wheel scrolling runs only while the pointer is over the field and the stack is taller than
      // the panel.
      if (rectTransform.sizeDelta.y < entriesTop - entriesBottom) {
        if (Input.mouseScrollDelta.y != 0) {
          // Each wheel notch moves the view two lines; the result is clamped to the stack, locking
          // at the bottom and unlocking elsewhere.
          viewOrigin += heightOfOneLine * 2 * Input.mouseScrollDelta.y;
          if (viewOrigin <= entriesBottom) {
            viewOrigin = entriesBottom;
            viewLocked = true;
          } else if (viewOrigin + rectTransform.sizeDelta.y > entriesTop) {
            viewOrigin = entriesTop - rectTransform.sizeDelta.y;
            viewLocked = false;
          } else {
            viewLocked = false;
          }
          logLayerTransform.anchoredPosition = new Vector2(0, -viewOrigin);
          UpdateScrollbar();
        }
      }
    }
  }
}
