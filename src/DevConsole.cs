using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Ingame console which allows the developer to call functions dynamically at runtime.
/// Use RegisterCommand() to connect functions defined in your code with commands in the console.
/// </summary>
public class DevConsole : MonoBehaviour {
  // Type of a function which will be passed in to run console commands.
  public delegate void CommandCallback(string cmd, int numArgs, string[] args);

  // Type for an initialized callback function.
  public delegate void InitializedCallback();

  // Type for Minimized callback.
  public delegate void MinimizedCallback();

  // Controls if the console will or won't be displayed on screen.
  public bool isVisible;

  // UI Scale.
  public float UIScale;

  // Controls how transparent the console will be.
  public float opacity;

  // Holds the default height that the console window opens with.
  public float defaultHeight;

  // Size of font that text is drawn with.
  public float fontSize;

  // [Optional] Internal font that the console uses. If unset it uses the default.
  public Font font;

  // [Optional] Color the log messages are drawn with by default.
  public Color defaultFontColor;

  // The maximum number of auto-complete lines that will be displayed simutaneously
  public int maxCompletionLines;

  // The maximum number of past commands that will be saved.
  public int maxCommandHistory;

  // Contains all the built-in and macro commands that can be called via the console.
  private Dictionary<string, CommandCallback> commands;

  // Registered function to callback when console and all items are fully initialized.
  private InitializedCallback initializedCallback;

  private MinimizedCallback minimizedCallback;

  // Number of scene items left to initialize.
  private int itemsLeftToInitialize;

  // Initial size of the canvas in screen space.
  private float canvasWidth;
  private float canvasHeight;

  // Reference to main console canvas;
  private RectTransform canvas;

  // Reference to background panel.
  private RectTransform bgPanel;
  private RectTransform bgPanelDragBar;
  private RectTransform bgPanelDragBarPressArea;

  // Reference to log panel (the area where the user sees log text).
  private RectTransform logPanel;

  // Reference to input panel (the area where the user types commands).
  private RectTransform inputPanel;

  // Reference to tag filter input panels that hold the label, input area and sizes.
  private RectTransform tagFilterInputPanel;
  private RectTransform tagFilterFramePanel;
  private RectTransform allFilterFramePanel;
  private RectTransform allFilterInputPanel;

  // Reference to tag filter label and modifiable properties.
  private RectTransform tagLabel;
  private Text tagLabelText;

  // Reference to second label.
  private RectTransform allLabel;
  private Text allLabelText;

  // Reference to close button.
  private RectTransform closeButton;

  // Reference to command input field which the user inputs commands.
  private RectTransform commandInputField;
  private Text commandInputFieldText;
  private InputField commandInputFieldIF;

  // Reference to the tag input field which the user inputs filtered tags.
  private RectTransform tagInputField;
  private Text tagInputFieldPlaceholder;
  private Text tagInputFieldText;

  // Reference to all input field.
  private RectTransform allInputField;
  private Text allInputFieldPlaceholder;
  private Text allInputFieldText;

  // Reference to the scrollable text field where all log entries are drawn.
  private RectTransform scrollableTextField;
  private ScrollableTextField scrollableTextFieldScript;

  // Reference to the scrollbar.
  private RectTransform scrollbar;

  // Reference to the clear button.
  private RectTransform clearButton;

  // Reference to command completion panel.
  private RectTransform completionPanel;
  private Text completionText;
  private RectTransform completionTextTransform;
  private ContentSizeFitter completionFitter;

  // Reference to the clear tag button.
  private RectTransform clearTagButton;

  // Reference to the canvas group.
  private CanvasGroup canvasGroup;

  // Drag bar related variables.
  private float referenceResolutionY;
  private bool dragBarIsPressed;
  private float dragBarPressedAtMouseY;
  private float pointerDownAtDragBarY;
  private float dragBarPanelOffsetY;      // Distance between bg panel and bar UI.
  private float dragBarPressAreaOffsetY;  // Distance between bar and press area UI.

  // Control variables for adjusting UI elements via UI scale.
  // All these variables hold initial values before UI scaling,
  // except external pubilc variables like UIScale and opacity.

  // Initial distance between Y border of background panel and its child bar pressable area.
  private float initialDragBarPanelOffsetY;

  // Initial height of the bar that holds the pressable drag area.
  private float initialDragBarHeight;

  // Initial height of pressable drag area under the bar.
  private float initialPressAreaHeight;

  // Distance between background panel border (Y) and input panel.
  private float initialInputPanelOffset;
  private float inputPanelOffset;

  // Height of the input panel.
  private float inputPanelHeight;
  private float initialInputPanelHeight;

  // Position of the log panel.
  private float initialLogPanelY;

  // Distance between log panel bottom and background panel bottom - values closer to console top have lower values.
  private float logPanelBottomOffset;
  private float initialLogPanelBottomOffset;

  // Distance between canvas Y top and filter/button controls.
  private float initialTopMargin;

  // Initial height of tag/all filter panels.
  private float initialTopBarHeight;

  // Initial distance between Y label text and canvas Y top.
  private float initialLabelOffset;

  // Initial size of close button.
  private float initialCloseButtonSize;

  // Initial distance between canvas Y top and close button center.
  private float initialCloseButtonOffsetY;

  // Initial distance between canvas X and close button center.
  private float initialCloseButtonOffsetX;

  // If the console is refactored to not always take the full screen width,
  // adjust this value for font size/UI size calculations to take the entire button area.
  private float topRightButtonAreaWidth = 0;

  // Distance between close button center and right edge of either filter panels (currently same).
  private float initialLogEntryRightMargin;

  // Filter panel related variables.

  // Width of fixed-width (text) parts of filter panel.
  private float filterPanelLabelWidth;

  // Distance between label and input field.
  private float tagLabelOffset;

  // Distance between second label and its input field.
  private float allLabelOffset;

  // Initial width and height for filter labels.
  private float initialFilterLabelWidth;
  private float initialFilterLabelHeight;
  private float initialFilterLabelFontSize;

  // Distance between input panel border (Y) and command input field (Y).
  private float commandInputFieldOffset;
  private float initialCommandInputFieldOffset;

  // Distance between tag/all input panel border (X) and input field border (X).
  // Values are for both input fields.
  private float initialInputFieldMarginX;

  // Initial offsets and heights for the tag and  log input fields.
  private float initialInputFieldHeight;
  private float initialFilterFieldOffsetY;
  private float filterFieldOffsetY;

  // Distance between canvas and log field/scrollbar.
  private float initialLogFieldMargin;
  private float initialLogFieldOffsetY;
  private float logFieldMargin;
  private float logFieldOffsetY;

  // Distance between log panel (Y) and scrollbar up-left button(Y).
  private float initialScrollbarMargin;
  private float scrollbarMargin;
  private float initialScrollbarOffsetX; // Distance between canvas edge (X) and the scrollbar.
  private float initialScrollbarWidth; // Scrollbar width.

  // Distance between top (Y) and X border of the clear button.
  private float initialClearButtonOffsetY; // Values for center of clear button.
  private float initialClearButtonOffsetX;

  // Distance between background panel drag bar (Y) and log command completion panel.
  private float completionPanelOffsetY;
  private float initialCompletionPanelOffsetY;

  // Distance between clear tag button (X and Y).
  private float initialClearTagButtonOffsetX;
  private float initialClearTagButtonOffsetY;

  private float clearTagButtonOffsetX;
  private float clearTagButtonOffsetY;

  // This is list of all log entries that have been logged in order they were logged.
  private List<DevConsoleLogEntry> logEntries;
  private long logEntrySequence;

  // Comparers for sorting log entries in either order they were logged (using sequence numbers),
  // or by tags for filters.
  private DevConsoleLogTagComparer tagComparer;
  private DevConsoleLogSeqComparer seqComparer;

  // Log completion controls.
  private string currentCompletionCommand;

  // Remember any command inputs into a history list.
  private LinkedList<string> commandHistory;
  private LinkedListNode<string> commandHistoryNode;

  // Private reference to tag input field's input field script.
  private InputField tagInputFieldIF;

  // The dictionary that holds the help text of each registered command.
  private Dictionary<string, string> help = new Dictionary<string, string>();

  // The list of blocked characters (not typable).
  private List<char> blockedChars;


  //////////////////////////////
  // Public functions.        //
  //////////////////////////////
  /// <summary>
  /// Indicates whether the console is ready to go (all components found/registered and initialized).
  /// </summary>
  /// <returns>True if fully initialized, false otherwise.</returns>
  public bool IsInitialized() {
    // A negative count also counts as initialized.
    if (itemsLeftToInitialize <= 0) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Registers a function (cb) to callback when console is fully initialized (all items found/registered and UI works).
  /// </summary>
  public void RegisterInitializedCallback(InitializedCallback cb) {
    initializedCallback = cb;
  }

  /// <summary>
  /// Register a function (cb) to callback when console is minimized (hidden).
  /// </summary>
  public void RegisterMinimizedCallback(MinimizedCallback cb) {
    minimizedCallback = cb;
  }

  /// <summary>
  /// Console command to register a callback for a command the user inputs in the console.
  /// </summary>
  /// <param name="cmd">Name of command.</param>
  /// <param name="cb">Callback to invoke when command is sent.</param>
  /// <param name="helpText">[optional] Help text to display when a user types help for a command.</param>
  public void RegisterCommand(string cmd, CommandCallback cb, string helpText = "no help available") {
    RegisterCommandImpl(cmd, cb, helpText);
  }

  /// <summary>
  /// Removes a command from console command list (if it exists).
  /// </summary>
  /// <param name="cmd">Command to be removed.</param>
  public void UnregisterCommand(string cmd) {
    UnregisterCommandImpl(cmd);
  }

  /// <summary>
  /// Removes all commands from console command list (thereby making the console useless till you re-register commands).
  /// </summary>
  public void UnregisterAllCommands() {
    UnregisterAllCommandsImpl();
  }

  /// <summary>
  /// Logs a message to console.
  /// </summary>
  /// <param name="text">Message to log (logged without tags).</param>
  public void Log(string text) {
    LogImpl(null, text, defaultFontColor, defaultFontColor);
  }

  /// <summary>
  /// Logs a message to console.
  /// </summary>
  /// <param name="tag">Tag to attach to message (for how log view is filtered by tags).</param>
  /// <param name="text">Message to log.</param>
  public void Log(string tag, string text) {
    LogImpl(tag, text, defaultFontColor, defaultFontColor);
  }

  /// <summary>
  /// Log a message to console.
  /// </summary>
  /// <param name="tag">String tag that will be displayed before the user-defined text operation.</param>
  /// <param name="text">Text to render to screen.</param>
  /// <param name="tagColor">Color (RGB) to render the tag text in.</param>
  /// <param name="textColor">Color (RGB) to render the user-defined text in.</param>
  public void Log(string tag, string text, Color tagColor, Color textColor) {
    LogImpl(tag, text, tagColor, textColor);
  }

  /// <summary>
  /// Gets the current log text displayed in the console.
  /// </summary>
  /// <returns>String containing all text displayed in log.</returns>
  public string GetLogText() {
    return GetLogTextImpl();
  }

  /// <summary>
  /// Control whether the console is displayed on screen.
  /// </summary>
  /// <param name="isVisible">Desired state (visible if true, invisible if false).</param>
  public void SetVisible(bool isVisible) {
    SetVisibleImpl(isVisible);
  }

  /// <summary>
  /// Allows you to manually set focus on the command input field, effectively bringing up the keyboard.
  /// </summary>
  public void ActivateCommandInput() {
    // Any partly typed command is discarded before focusing.
    commandInputFieldIF.text = string.Empty;
    commandInputFieldIF.ActivateInputField();
  }

  /// <summary>
  /// Set the console height scaled from 0.0 to 1.0.
  /// </summary>
  /// <param name="height">Console height to set.</param>
  public void SetHeight(float height) {
    SetHeightImpl(height);
  }

  /// <summary>
  /// Set the console transparency.
  /// Minimum allowed value is 0.1.
  /// </summary>
  /// <param name="opacity">Opacity level to set in the range 0.0 to 1.0.</param>
  public void SetOpacity(float opacity) {
    SetOpacityImpl(opacity);
  }

  /// <summary>
  /// Set the font size used by the console.
  /// Minimum allowed value is 8.
  /// </summary>
  /// <param name="fontSize">Font size to set.</param>
  public void SetFontSize(float fontSize) {
    SetFontSizeImpl(fontSize);
  }

  /// <summary>
  /// Filter log channels by the specified tag.
  /// </summary>
  /// <param name="tag">Tag of channel to filter by.</param>
  public void FilterTag(string tag) {
    FilterTagImpl(tag);
  }

  /// <summary>
  /// Clears log output.
  /// </summary>
  public void Clear() {
    ClearImpl();
  }

  /// <summary>
  /// Prevent a character from being typable into the console (in addition to the defaults).
  /// Use UnregisterBlockedChar() to remove the descriptions.
  /// </summary>
  /// <param name="c">Char to be blocked.</param>
  public void RegisterBlockedChar(char c) {
    // Duplicates are ignored, so one UnregisterBlockedChar call always fully unblocks a character.
    if (!blockedChars.Contains(c)) {
      blockedChars.Add(c);
    }
  }

  /// <summary>
  /// Allow a character to be typable into the console (in addition to the defaults).
  /// Use RegisterBlockedChar() to remove blocked character.
  /// </summary>
  /// <param name="c">Char to be unblocked.</param>
  public void UnregisterBlockedChar(char c) {
    blockedChars.Remove(c);
  }

  // ////////////////////////////
  // Call back event handlers.//
  // ////////////////////////////
  /// <summary>
  /// Event handler for when input field's X is clicked.
  /// </summary>
  public void onClearTag() {
    tagInputFieldIF.text = string.Empty;
    tagInputFieldIF.ActivateInputField();
  }

  /// <summary>
  /// Event handler for when input field submits command, i.e. player pressed enter.
  /// </summary>
  public void onCommandConfirm() {
    // Submission is ignored when editing was cancelled, when the left mouse button is held (focus
    // lost by clicking elsewhere), or when the text is empty.
    if (!commandInputFieldIF.wasCanceled && !Input.GetMouseButton(0) && commandInputFieldIF.text.Length > 0) {
      // The raw text goes into history even when the command is unknown. The history cursor is
      // moved to this newest entry, so Up arrow starts from here.
      commandHistoryNode = commandHistory.AddLast(commandInputFieldIF.text);
      // Trailing spaces are trimmed before splitting. Repeated spaces inside the text still
      // produce empty argument tokens.
      string[] tokens = commandInputFieldIF.text.TrimEnd(new[]{' '}).Split(new[]{' '});

      CommandCallback cb = null;
      // Only the command name is lowercased, so a command registered with uppercase letters can
      // never be matched from input. Arguments keep their case.
      string cmd = tokens[0].ToLower();
      if (commands.ContainsKey(cmd)) {
        cb = commands[cmd];
        // Callbacks get a null args array and 0 when no arguments follow the command.
        string[] args = null;
        int num_args = 0;
        if (tokens.Length > 1) {
          args = new string[tokens.Length - 1];
          for (int i = 0; i < args.Length; i++) {
            args[i] = tokens[i + 1];
          }
          num_args = args.Length;
        }

        // The echo line is added before the callback runs, so anything the callback logs appears
        // below it.
        scrollableTextFieldScript.AddTextEntry("> " + string.Join(" ", tokens));
        scrollableTextFieldScript.Redraw(true);

        cb.Invoke(cmd, num_args, args);
      } else {
        string txt = string.Format("Unrecognized command '{0}'. 'list' to display commands.", cmd);

        scrollableTextFieldScript.AddTextEntry(txt);
        scrollableTextFieldScript.Redraw(true);
      }
    }
  }

  /// <summary>
  /// Event handler for when command input field value changes.
  /// </summary>
  public void onCommandValueChange() {
    if (commandInputFieldIF.text.Length > 0) {
      // Only the last character is checked, which assumes typing changes one character per event.
      // A trailing newline or a blocked character is dropped.
      if (commandInputFieldIF.text[commandInputFieldIF.text.Length-1] == '\n' ||
          blockedChars.Contains(commandInputFieldIF.text[commandInputFieldIF.text.Length-1])) {
        commandInputFieldIF.text = commandInputFieldIF.text.Remove(commandInputFieldIF.text.Length-1);
      }

      // Leading spaces are stripped so the first token is always the command name.
      commandInputFieldIF.text = commandInputFieldIF.text.TrimStart(new[]{' '});
    }

    applyCompletion(commandInputFieldIF.text);
  }

  /// <summary>
  /// Applies completion text to various controls when command is changed.
  /// </summary>
  /// <param name="cmd">Command used to help complete.</param>
  private void applyCompletion(string cmd) {
    if (cmd.Length == 0) {
      clearCompletion();
      return;
    }

    string[] tokens = cmd.Split(new[]{' '});
    // Completion applies only to the first word. As soon as a space separates tokens, no
    // completion is shown.
    if (tokens.Length > 1) {
      clearCompletion();
      return;
    }

    // If user typed a space, get rid of any completions.
    if (cmd[cmd.Length-1] == ' ') {
      clearCompletion();
      return;
    }

    // Commands are matched by prefix against the lowercased input.
    List<string> completionCommands = searchCompletionCommands(cmd.ToLower());
    if (completionCommands.Count == 0) {
      clearCompletion();
      return;
    }

    currentCompletionCommand = GetCurrentCompletionCommand(completionCommands);
    string tempCompletionText = string.Empty;
    completionText.fontSize = (int)(UIScale * fontSize);
    // A single "j" is laid out to measure one line's height including the descender. Every later
    // line count is a multiple of this height, so it must be measured at the current font size.
    completionText.text = "j";
    completionFitter.SetLayoutVertical();
    float singleLineHeight = completionTextTransform.sizeDelta.y;
    completionText.text = string.Empty;

    for (int i = 0; i < completionCommands.Count; i++) {
      // The candidate is appended with a trailing " ..." so the measurement reserves room for the
      // ellipsis that is shown if this entry turns out to be the last one that fits.
      completionText.text += completionCommands[i] + " ...";
      completionFitter.SetLayoutVertical();
      // Adding a tenth of a line height before the integer division absorbs layout rounding. For
      // example, a text height of 59.6 with 20-unit lines gives (59.6 + 2) / 20 = 3.08, so 3 lines
      // rather than 2.
      int numLines = (int)((completionTextTransform.sizeDelta.y + singleLineHeight * 0.1) / singleLineHeight);
      if (numLines > maxCompletionLines) {
        // Currently when you see '...' at the end of your commands, it means there are more commands
        // which could fit in the completion area, but the completion text area has reached its 'maxCompletionLines'.
        completionText.text = tempCompletionText + "...";
        completionFitter.SetLayoutVertical();
        break;
      } else {
        // Entries accepted so far are kept separately, because completionText is overwritten with
        // trial text on each pass.
        tempCompletionText += completionCommands[i] + "  ";
        completionText.text = tempCompletionText;
      }
    }

    // The panel is made 6% taller than the fitted text. For example, 40 units of text give a
    // 42.4-unit panel.
    completionPanel.sizeDelta = new Vector2(completionPanel.sizeDelta.x,
        completionTextTransform.sizeDelta.y * 1.06f);
  }

  /// <summary>
  /// Clears command completion text and any other current completion states.
  /// </summary>
  private void clearCompletion() {
    completionText.text = string.Empty;
    completionFitter.SetLayoutVertical();
    completionPanel.sizeDelta = new Vector2(completionPanel.sizeDelta.x, 0);
    currentCompletionCommand = null;
  }

  /// <summary>
  /// Search command strings and return ones which begin with the specified substring.
  /// </summary>
  /// <param name="cmd">Command substring to search.</param>
  /// <returns>List of commands which begin with substring.</returns>
  private List<string> searchCompletionCommands(string cmd) {
    List<string> matchedCmds = new List<string>();
    foreach(KeyValuePair<string, CommandCallback> cb in commands) {
      if (cb.Key.StartsWith(cmd)) {
        matchedCmds.Add(cb.Key);
      }
    }

    // Sort in alphabetical order for easier browsing.
    matchedCmds.Sort();
    return matchedCmds;
  }

  /// <summary>
  /// Gets command completion and searches command the current command's possible completions.
  /// </summary>
  /// <param name="completionCommands">Current commands completion which matches the command inputted.</param>
  /// <returns>The next likely completion of the currently typed in command.</returns>
  private string GetCurrentCompletionCommand(List<string> completionCommands) {
    // Find next likely command that will be selected when 'Tab' is hit.
    int charIndex = 1;
    while (true) {
      char nextChar = '\0';
      foreach (string cmd in completionCommands) {
        // When a match is only charIndex characters long, the sorted first entry is returned
        // whole. For example, "help" and "helpx" give "help". A single match always ends here and
        // returns that command.
        if (charIndex >= cmd.Length) {
          return completionCommands[0];
        } else {
          if (nextChar == '\0') {
            nextChar = cmd[charIndex];
          } else {
            if (nextChar != cmd[charIndex]) {
              // This is the first position where two matches differ, so everything before it is
              // common to all of them.
              return completionCommands[0].Substring(0, charIndex);
            } else {
              continue;
            }
          }
        }
      }

      charIndex++;
    }
  }

  /// <summary>
  /// Event handler for close button.
  /// </summary>
  public void onClose() {
    SetVisibleImpl(false);
  }

  /// <summary>
  /// Event handler for clear button.
  /// </summary>
  public void onClear() {
    ClearImpl();
  }

  /// <summary>
  /// Event handler for when user presses enter in the tag filter input field text field.
  /// </summary>
  public void onFilterTag() {
    FilterTagImpl(tagInputFieldText.text);
  }

  // //////////////////
  // Implementations//
  // //////////////////
  /// <summary>
  /// Implements un-registering a command.
  /// </summary>
  /// <param name="cmd">String name of command to unregister.</param>
  private void UnregisterCommandImpl(string cmd) {
    if (cmd == null || cmd == string.Empty) { return; }

    if (commands.ContainsKey(cmd)) {
      commands.Remove(cmd);
      help.Remove(cmd);
    } else {
      // Logged to the console without a tag.
      Log("Unable to unregister command '" + cmd + "' because it's not found.");
    }
  }

  /// <summary>
  /// Implementation of unregistering all commands.
  /// </summary>
  private void UnregisterAllCommandsImpl() {
    commands.Clear();
    help.Clear();
    // After this, only the built-in commands remain registered.
    RegisterBuiltInCommands();
  }

  /// <summary>
  /// Implementation of logging a message to console.
  /// </summary>
  /// <param name="tag">Tag to attach to message (for how log view is filtered by tags).</param>
  /// <param name="text">Message to log.</param>
  private void LogImpl(string tag, string text, Color tagColor, Color textColor) {
    // Characters available to be displayed are only between certain a certain ascii value, but since we have some
    // non-typeable characters we'll explicitly check them here so we don't run into issues in filter/clearing tags.
    if (tag != null && tag != System.String.Empty) {
      for (int i = 0; i < tag.Length; i++) {
        // Tags are limited to characters up to 255. The error is logged without a tag, so this
        // check cannot recurse.
        if (tag[i] > 255) {
          Log("DevConsole.Log() failed because tag had invalid character '" + tag[i] + "'.");
          return;
        }
      }
    }

    scrollableTextFieldScript.AddTextEntry(tag, text, tagColor, textColor);
    scrollableTextFieldScript.Redraw(true);

    // The null tag is converted only after the entry is displayed. The stored entry then has a
    // non-null tag for the tag comparer and for equality checks during filtering.
    if (tag == null) {
      tag = string.Empty;
    }
    DevConsoleLogEntry logEntry = new DevConsoleLogEntry();
    logEntry.tag = tag;
    logEntry.text = text;
    logEntry.tagColor = tagColor;
    logEntry.textColor = textColor;
    // Sequence numbers increase by one with each logged entry and are never reset, not even by
    // Clear. This lets the sequence comparer restore logging order after a tag sort.
    logEntry.sequence = logEntrySequence;
    logEntries.Add(logEntry);
    ++logEntrySequence;
  }

  /// <summary>
  /// Implementation of fitering log channels by tag.
  /// </summary>
  /// <param name="tag">Tag of channel to filter.</param>
  private void FilterTagImpl(string tag) {
    if (tag == null) {
      return;
    }

    // Clear filter if user clears tag filter input.
    if (tag == string.Empty) {
      scrollableTextFieldScript.ClearAllEntries();
      foreach(DevConsoleLogEntry logEntry in logEntries) {
        // Untagged entries are stored with an empty tag but are displayed with a null tag, so they
        // render without a tag prefix.
        string tg = logEntry.tag;
        if (logEntry.tag == string.Empty) {
          tg = default(string);
        }
        scrollableTextFieldScript.AddTextEntry(tg, logEntry.text, logEntry.tagColor, logEntry.textColor);
      }

      scrollableTextFieldScript.Redraw(true);
      return;
    }

    for (int i = 0; i < tag.Length; i++) {
      if (tag[i] > 255) {
        Log("Unable to filter by tag because of invalid character '" + tag[i] + "'.");
        return;
      }
    }

    // The log is sorted by tag on a copy, so logEntries keeps logging order.
    List<DevConsoleLogEntry> tempLogs = new List<DevConsoleLogEntry>(logEntries);
    tempLogs.Sort(tagComparer);

    DevConsoleLogEntry tempEntry = new DevConsoleLogEntry();
    tempEntry.tag = tag;
    // BinarySearch lands on some entry with this tag, not necessarily the first one. The two loops
    // below therefore scan forward and backward from it.
    int firstMatch = tempLogs.BinarySearch(tempEntry, tagComparer);

    if (firstMatch < 0) {
      scrollableTextFieldScript.ClearAllEntries();
      scrollableTextFieldScript.Redraw(true);
      return;
    }

    List<DevConsoleLogEntry> matchedLogs = new List<DevConsoleLogEntry>();
    for (int i = firstMatch; i < tempLogs.Count && tempLogs[i].tag == tag; i++) {
      matchedLogs.Add(tempLogs[i]);
    }
    for (int i = firstMatch-1; i >= 0 && tempLogs[i].tag == tag; i--) {
      matchedLogs.Add(tempLogs[i]);
    }

    // The tag sort scrambled logging order, so sorting by sequence number restores it before
    // display.
    matchedLogs.Sort(seqComparer);
    scrollableTextFieldScript.ClearAllEntries();
    for (int i = 0; i < matchedLogs.Count; i++) {
      string tg = matchedLogs[i].tag;
      if (matchedLogs[i].tag == string.Empty) {
        tg = default(string);
      }

      scrollableTextFieldScript.AddTextEntry(tg, matchedLogs[i].text, matchedLogs[i].tagColor, matchedLogs[i].textColor);
    }

    scrollableTextFieldScript.Redraw(true);
  }

  // Internal log font size implementation.
  private void SetFontSizeImpl(float fontSize) {
    if (fontSize < 8f) {
      Log("Unable to set font less than size of 8.");
      return;
    }

    this.fontSize = fontSize;
    float fontSizeScaled = UIScale * fontSize;

    completionText.fontSize = (int) fontSizeScaled;
    scrollableTextFieldScript.fontSize = fontSizeScaled;
    tagInputFieldText.fontSize = (int) fontSizeScaled;
    allInputFieldText.fontSize = (int) fontSizeScaled;
    commandInputFieldText.fontSize = (int) fontSizeScaled;
  }

  // Internal clear implementation.
  private void ClearImpl() {
    // Both the display and the stored entries are cleared. Sequence numbers keep counting.
    scrollableTextFieldScript.ClearAllEntries();
    scrollableTextFieldScript.Redraw(true);
    logEntries.Clear();
  }

  // Internal implementation of registering a command callback with its associated string name.
  private void RegisterCommandImpl(string cmd, CommandCallback cb, string helpText = "no help provided") {
    if (cmd == null || cmd == string.Empty || cb == null) {
      // Reported to the Unity log rather than the console, so it is visible even before the
      // console is shown.
      Debug.LogError("DevConsole.RegisterCommand() failed because of invalid arguments.");
      return;
    }

    if (!commands.ContainsKey(cmd)) {
      commands.Add(cmd, cb);
      help.Add(cmd, helpText);
    } else {
      // Registering an existing name replaces both its callback and its help text.
      commands[cmd] = cb;
      help[cmd] = helpText;
    }
  }

  /// <summary>
  /// Gets log text in the console.
  /// </summary>
  /// <returns>Returns the string value of all displayed logs.</returns>
  private string GetLogTextImpl() {
    return scrollableTextFieldScript.GetAllText();
  }

  /// <summary>
  /// Internal implementation of setting visibility in console.
  /// </summary>
  /// <param name="isVisible">Will be visible if true, false otherwise.</param>
  private void SetVisibleImpl(bool isVisible) {
    this.isVisible = isVisible;
    if (isVisible) {
      // The stored opacity is applied only when the console is shown.
      canvasGroup.alpha = opacity;
      canvasGroup.blocksRaycasts = true;
      canvasGroup.interactable = true;
      if (commandInputFieldIF) {
        commandInputFieldIF.enabled = true;
      }
    } else {
      // Raycasts and interaction are turned off along with alpha, so the hidden panel does not
      // take clicks or input.
      canvasGroup.alpha = 0.0f;
      canvasGroup.blocksRaycasts = false;
      canvasGroup.interactable = false;
      if (commandInputFieldIF) {
        commandInputFieldIF.enabled = false;
      }

      // The callback runs whenever the console is hidden, including the initial SetVisibleImpl
      // call from Start when isVisible is false.
      if (minimizedCallback != null) {
        minimizedCallback();
      }
    }
  }

  /// <summary>
  /// Internal implementation of setting console opacity.
  /// </summary>
  /// <param name="opacity">Opacity to set in the range of 0.0 to 1.0.</param>
  private void SetOpacityImpl(float opacity) {
    // Values below 0.1 are rejected and the current opacity is kept.
    if (opacity < 0.1f) {
      Log("Opacity can't be set lower than " + 0.1f + ".");
      return;
    }

    this.opacity = opacity;
    // While the console is hidden, the value is only stored and is applied on the next show.
    if (isVisible) {
      canvasGroup.alpha = opacity;
    }
  }

  /// <summary>
  /// Internal implementation of setting console height.
  /// </summary>
  /// <param name="height">Height of console. 1.0 is the max, 0.0 is the min.</param>
  private void SetHeightImpl(float height) {
    // Limit height moving up and down and make sure UI elements still works when placed at those positions.
    float upperBound = 1.0f - 0.029999971f * UIScale;
    float lowerBound = 0.035f * UIScale;

    if (height > upperBound) {
      height = upperBound;
    } else if (height < lowerBound) {
      height = lowerBound;
    }

    // The bar's y position counts up from the bottom. For example, with a reference height of 1080
    // and height 0.4, the bar sits at (1 - 0.4) * 1080 = 648.
    float newBarHeight = (1.0f - height) * referenceResolutionY;
    // The bar is clamped so the log panel height computed below is never negative.
    if (newBarHeight + logPanelBottomOffset > logPanel.anchoredPosition.y) {
      newBarHeight = logPanel.anchoredPosition.y - logPanelBottomOffset;
    }

    // For actual scripting with UI system, just try to manually position the UI elements.
    bgPanelDragBar.anchoredPosition = new Vector2(bgPanelDragBar.anchoredPosition.x, newBarHeight);
    bgPanel.offsetMin = new Vector2(bgPanel.offsetMin.x, newBarHeight + dragBarPanelOffsetY);
    bgPanelDragBarPressArea.anchoredPosition = new Vector2(bgPanelDragBarPressArea.anchoredPosition.x,
        newBarHeight + dragBarPressAreaOffsetY);

    inputPanel.anchoredPosition = new Vector2(inputPanel.anchoredPosition.x, newBarHeight + inputPanelOffset);
    logPanel.sizeDelta = new Vector2(logPanel.sizeDelta.x,
        logPanel.anchoredPosition.y - bgPanelDragBar.anchoredPosition.y - logPanelBottomOffset);
    commandInputField.anchoredPosition = new Vector2(commandInputField.anchoredPosition.x,
        bgPanelDragBar.anchoredPosition.y + commandInputFieldOffset);

    // The text field sits logFieldOffsetY above the log panel's bottom edge, which is its top y
    // minus its height.
    scrollableTextField.anchoredPosition = new Vector2(scrollableTextField.anchoredPosition.x,
        logFieldOffsetY + logPanel.anchoredPosition.y - logPanel.sizeDelta.y);
    scrollableTextField.sizeDelta = new Vector2(scrollableTextField.sizeDelta.x, logPanel.sizeDelta.y - logFieldMargin*2);
    scrollableTextFieldScript.Redraw(true);

    scrollbar.sizeDelta = new Vector2(logPanel.sizeDelta.y - scrollbarMargin*2, scrollbar.sizeDelta.y);
    completionPanel.anchoredPosition = new Vector2(completionPanel.anchoredPosition.x,
        bgPanelDragBar.anchoredPosition.y + completionPanelOffsetY);
    completionTextTransform.anchoredPosition = new Vector2(completionTextTransform.anchoredPosition.x,
        bgPanelDragBar.anchoredPosition.y + completionPanelOffsetY);
  }

  /// <summary>
  /// Set UI Scale.
  /// </summary>
  /// <param name="UIScale">Ratio to shrink/grow the UI by.</param>
  private void SetUIScaleImpl(float UIScale) {
    // Disallow infinitely small UI.
    if (UIScale <= 0.0f) { return; }

    this.UIScale = UIScale;

    // Drag Bar
    dragBarPanelOffsetY = UIScale * initialDragBarPanelOffsetY;
    bgPanel.offsetMin = new Vector2(bgPanel.offsetMin.x, bgPanelDragBar.anchoredPosition.y + dragBarPanelOffsetY);
    bgPanelDragBar.sizeDelta = new Vector2(bgPanelDragBar.sizeDelta.x, UIScale * initialDragBarHeight);
    bgPanelDragBarPressArea.sizeDelta = new Vector2(bgPanelDragBarPressArea.sizeDelta.x, UIScale * initialPressAreaHeight);

    // Input panel.
    inputPanelOffset = (UIScale * (initialInputPanelOffset + 1.0f)) - 1.0f;
    inputPanel.anchoredPosition = new Vector2(inputPanel.anchoredPosition.x, inputPanelOffset + bgPanelDragBar.anchoredPosition.y);
    // Only the part above the 2-unit border scales. For example, a 40-unit panel at scale 2
    // becomes 2 * 38 + 2 = 78.
    inputPanelHeight = UIScale * (initialInputPanelHeight - 2.0f) + 2.0f;
    inputPanel.sizeDelta = new Vector2(inputPanel.sizeDelta.x, inputPanelHeight);
    // The horizontal insets grow by (UIScale - 1) on each side, which is 0 at scale 1.
    inputPanel.offsetMin = new Vector2(UIScale * 1.0f - 1.0f, inputPanel.offsetMin.y);
    inputPanel.offsetMax = new Vector2(-(UIScale * 1.0f - 1.0f), inputPanel.offsetMax.y);

    // Log panel.
    logPanel.anchoredPosition = new Vector2(logPanel.anchoredPosition.x,
        referenceResolutionY - UIScale * (referenceResolutionY - initialLogPanelY + 1.0f) + 1.0f);
    logPanelBottomOffset = UIScale * initialLogPanelBottomOffset - 1.0f;
    logPanel.sizeDelta = new Vector2(logPanel.sizeDelta.x, logPanel.anchoredPosition.y -
        bgPanelDragBar.anchoredPosition.y - logPanelBottomOffset);
    logPanel.offsetMin = new Vector2(UIScale * 1.0f - 1.0f, logPanel.offsetMin.y);
    logPanel.offsetMax = new Vector2(-(UIScale * 1.0f - 1.0f), logPanel.offsetMax.y);

    // Close button.
    closeButton.sizeDelta = new Vector2(UIScale * initialCloseButtonSize, UIScale * initialCloseButtonSize);
    closeButton.anchoredPosition = new Vector2(UIScale * initialCloseButtonOffsetX,
        referenceResolutionY - UIScale * initialCloseButtonOffsetY);

    // Clear button.
    clearButton.localScale = new Vector3(UIScale, UIScale, 1.0f);
    clearButton.anchoredPosition = new Vector2(UIScale * initialClearButtonOffsetX,
        referenceResolutionY - UIScale * initialClearButtonOffsetY);
    // This is the width taken by the top-right buttons plus a 4% margin. It must be computed
    // before GetTagFramePanelWidth, which subtracts it.
    topRightButtonAreaWidth = (-clearButton.anchoredPosition.x + clearButton.sizeDelta.x*0.5f*UIScale) * 1.04f;

    // Filter panels.
    float tfPanelWidth = GetTagFramePanelWidth();
    tagFilterInputPanel.anchoredPosition = new Vector2(UIScale * (tagFilterInputPanel.anchoredPosition.x+1.0f) - 1.0f,
        referenceResolutionY - UIScale * initialTopMargin + 1.0f);
    float newTagInputWidth = GetTagInputPanelWidth(tfPanelWidth);
    tagFilterInputPanel.sizeDelta = new Vector2(newTagInputWidth, UIScale * (initialTopBarHeight - 2.0f) + 2.0f);
    tagFilterFramePanel.anchoredPosition = new Vector2(UIScale *(tagFilterFramePanel.anchoredPosition.x+1.0f),
        referenceResolutionY - UIScale * initialTopMargin + 1.0f);
    tagFilterFramePanel.sizeDelta = new Vector2(tfPanelWidth, UIScale * (initialTopBarHeight - 2.0f) + 2.0f);
    // The "all" filter panels fill whatever the tag panels leave, so they must be updated after
    // the tag panel sizes are set.
    UpdateAllFilterPanelPositions();

    // Filter labels.
    tagLabel.anchoredPosition = new Vector2(UIScale * tagLabelOffset + tagFilterInputPanel.sizeDelta.x +
        tagFilterInputPanel.anchoredPosition.x, referenceResolutionY - UIScale * initialLabelOffset);
    tagLabel.sizeDelta = new Vector2(UIScale * initialFilterLabelWidth, UIScale * initialFilterLabelHeight);
    tagLabelText.fontSize = Mathf.RoundToInt(UIScale * initialFilterLabelFontSize);

    allLabel.anchoredPosition = new Vector2(UIScale * tagLabelOffset + allFilterInputPanel.sizeDelta.x +
        allFilterInputPanel.anchoredPosition.x, referenceResolutionY - UIScale * initialLabelOffset);
    allLabel.sizeDelta = new Vector2(tagLabel.sizeDelta.x, tagLabel.sizeDelta.y);
    allLabelText.fontSize = tagLabelText.fontSize ;

    // Command input field.
    float newInputFieldMarginX = UIScale * initialInputFieldMarginX;
    commandInputFieldOffset = UIScale * initialCommandInputFieldOffset;
    commandInputField.anchoredPosition = new Vector2(inputPanel.anchoredPosition.x + newInputFieldMarginX,
        bgPanelDragBar.anchoredPosition.y + commandInputFieldOffset);
    commandInputField.sizeDelta = new Vector2(canvas.rect.width - newInputFieldMarginX*2.0f -
        inputPanel.anchoredPosition.x*2.0f, UIScale * initialInputFieldHeight);
    commandInputFieldText.fontSize = (int)(UIScale * fontSize);

    // Filter input field.
    filterFieldOffsetY = UIScale * initialFilterFieldOffsetY;
    tagInputField.anchoredPosition = new Vector2(tagFilterInputPanel.anchoredPosition.x + newInputFieldMarginX,
        referenceResolutionY + filterFieldOffsetY);
    tagInputField.sizeDelta = new Vector2(tagFilterInputPanel.sizeDelta.x - newInputFieldMarginX*2.0f,
        UIScale * initialInputFieldHeight);
    tagInputFieldPlaceholder.fontSize = Mathf.RoundToInt(UIScale * fontSize * 0.75f);
    tagInputFieldText.fontSize = commandInputFieldText.fontSize;

    allInputField.anchoredPosition = new Vector2(allFilterInputPanel.anchoredPosition.x + newInputFieldMarginX,
        tagInputField.anchoredPosition.y);
    allInputField.sizeDelta = new Vector2(allFilterInputPanel.sizeDelta.x - newInputFieldMarginX*2.0f,
        tagInputField.sizeDelta.y);
    allInputFieldPlaceholder.fontSize = tagInputFieldPlaceholder.fontSize;
    allInputFieldText.fontSize = commandInputFieldText.fontSize;

    // Log entries field and scrollbar.
    logFieldMargin = UIScale * initialLogFieldMargin;
    logFieldOffsetY = UIScale * initialLogFieldOffsetY;
    scrollableTextField.anchoredPosition = new Vector2(logPanel.anchoredPosition.x + logFieldMargin,
        logFieldOffsetY + logPanel.anchoredPosition.y - logPanel.sizeDelta.y);
    scrollableTextField.sizeDelta = new Vector2(canvas.rect.width - logPanel.anchoredPosition.x - logFieldMargin -
        UIScale * initialLogEntryRightMargin, logPanel.sizeDelta.y - logFieldMargin*2.0f);
    scrollableTextFieldScript.fontSize = UIScale * fontSize;
    scrollableTextFieldScript.Redraw(false);

    scrollbarMargin = UIScale * initialScrollbarMargin;
    scrollbar.anchoredPosition = new Vector2(UIScale * initialScrollbarOffsetX, logPanel.anchoredPosition.y - scrollbarMargin);
    scrollbar.sizeDelta = new Vector2(logPanel.sizeDelta.y - scrollbarMargin*2.0f, UIScale * initialScrollbarWidth);

    // Command completion panel.
    completionPanelOffsetY = UIScale * initialCompletionPanelOffsetY;
    completionPanel.anchoredPosition = new Vector2(completionPanel.anchoredPosition.x,
        bgPanelDragBar.anchoredPosition.y + completionPanelOffsetY);
    completionTextTransform.anchoredPosition = new Vector2(completionTextTransform.anchoredPosition.x,
        bgPanelDragBar.anchoredPosition.y + completionPanelOffsetY);
    // The panel is resized only while a completion is shown. Otherwise it stays collapsed at
    // height 0.
    if (currentCompletionCommand != null) {
      completionPanel.sizeDelta = new Vector2(completionPanel.sizeDelta.x,
          completionTextTransform.sizeDelta.y * 1.06f);
    }
    completionText.fontSize = (int)(UIScale * fontSize);
    completionFitter.SetLayoutVertical();

    // Clear tag button.
    clearTagButtonOffsetX = UIScale * initialClearTagButtonOffsetX;
    clearTagButtonOffsetY = UIScale * initialClearTagButtonOffsetY;
    // The clear tag button stays at a fixed scaled offset past the right edge of the tag input
    // panel.
    clearTagButton.anchoredPosition = new Vector2(clearTagButtonOffsetX +
        (tagFilterInputPanel.anchoredPosition.x + tagFilterInputPanel.sizeDelta.x), clearTagButtonOffsetY);
    clearTagButton.localScale = new Vector3(UIScale, UIScale, 1.0f);
  }

  /// <summary>
  /// Registered callback for when user presses an area of the drag bars that allows one to resize the console.
  /// </summary>
  private void OnDragBarPressed(float y) {
    // Drag start positions are recorded so that Update moves the bar relative to where the press
    // began.
    dragBarIsPressed = true;
    dragBarPressedAtMouseY = y;
    // The bar position is stored as a fraction of the reference height, matching the fraction
    // SetHeightImpl expects.
    pointerDownAtDragBarY = bgPanelDragBar.anchoredPosition.y/referenceResolutionY;
  }

  /// <summary>
  /// Registered callback for when user releases pressable areas of drag bars used for resizing the console.
  /// </summary>
  private void OnDragBarReleased(float y) {
    dragBarIsPressed = false;
  }

  /// <summary>
  /// For given tag panel width, returns the input field's width.
  /// </summary>
  /// <returns>Width of tag input panel.</returns>
  /// <param name="tagFramePanelWidth">Tag frame panel width.</param>
  private float GetTagInputPanelWidth(float tagFramePanelWidth) {
    float labelWidth = UIScale * filterPanelLabelWidth;
    float width = tagFramePanelWidth - labelWidth;
    // The input part of the tag panel is never narrower than the scaled label width.
    if (width < labelWidth) {
      width = labelWidth;
    }
    return width;
  }

  /// <summary>
  /// Returns the width of the tag frame panel as currently set.
  /// </summary>
  /// <returns>Width of tag frame panel.</returns>
  private float GetTagFramePanelWidth() {
    // The tag frame gets 45% of the width left after the top-right buttons and its own left
    // offset. The "all" frame gets the remaining width.
    return (canvasWidth - topRightButtonAreaWidth - tagFilterFramePanel.anchoredPosition.x) * 0.45f;
  }

  /// <summary>
  /// Updates positions for all frame panel based on current and tag frame panel variables.
  /// </summary>
  private void UpdateAllFilterPanelPositions() {
    // All filter frame panel;
    allFilterFramePanel.anchoredPosition = new Vector2(tagFilterFramePanel.anchoredPosition.x +
        tagFilterFramePanel.sizeDelta.x, tagFilterFramePanel.anchoredPosition.y);
    allFilterFramePanel.sizeDelta = new Vector2(canvasWidth - topRightButtonAreaWidth -
        tagFilterFramePanel.anchoredPosition.x - tagFilterFramePanel.sizeDelta.x, tagFilterFramePanel.sizeDelta.y);

    // All filter input panel.
    allFilterInputPanel.anchoredPosition = new Vector2(tagFilterFramePanel.anchoredPosition.x +
        tagFilterFramePanel.sizeDelta.x, tagFilterFramePanel.anchoredPosition.y);
    allFilterInputPanel.sizeDelta = new Vector2(allFilterFramePanel.sizeDelta.x -
        UIScale * filterPanelLabelWidth, tagFilterFramePanel.sizeDelta.y);
  }

  /// <summary>
  /// Called when the console canvas' size was changed.
  /// </summary>
  /// <param name="widthChanged">Indicates whether the canvas width changed or not.</param>
  /// <param name="heightChanged">Indicates whether the canvas height changed or not.</param>
  private void CanvasSizeChanged(bool widthChanged, bool heightChanged) {
    if (widthChanged) {
      float tfPanelWidth = GetTagFramePanelWidth();
      float oldTagInputWidth = tagFilterInputPanel.sizeDelta.x;
      tagFilterInputPanel.sizeDelta = new Vector2(GetTagInputPanelWidth(tfPanelWidth), tagFilterInputPanel.sizeDelta.y);
      // The frame width is stored only when the clamped input width actually changed.
      if (tagFilterInputPanel.sizeDelta.x != oldTagInputWidth) {
        tagFilterFramePanel.sizeDelta = new Vector2(tfPanelWidth, tagFilterFramePanel.sizeDelta.y);
      }
      UpdateAllFilterPanelPositions();

      // Positions of the filter labels.
      tagLabel.anchoredPosition = new Vector2(UIScale * tagLabelOffset + tagFilterInputPanel.sizeDelta.x +
          tagFilterInputPanel.anchoredPosition.x, tagLabel.anchoredPosition.y);
      allLabel.anchoredPosition = new Vector2(UIScale * tagLabelOffset + allFilterInputPanel.sizeDelta.x +
          allFilterInputPanel.anchoredPosition.x, tagLabel.anchoredPosition.y);

      float newInputFieldMarginX = UIScale * initialInputFieldMarginX;
      commandInputField.sizeDelta = new Vector2(canvas.rect.width - UIScale * initialInputFieldMarginX*2.0f -
          inputPanel.anchoredPosition.x*2.0f, commandInputField.sizeDelta.y);

      tagInputField.anchoredPosition = new Vector2(tagFilterInputPanel.anchoredPosition.x + newInputFieldMarginX,
          tagInputField.anchoredPosition.y);
      tagInputField.sizeDelta = new Vector2(tagFilterInputPanel.sizeDelta.x - newInputFieldMarginX*2.0f,
          tagInputField.sizeDelta.y);

      allInputField.anchoredPosition = new Vector2(allFilterInputPanel.anchoredPosition.x + newInputFieldMarginX,
          allInputField.anchoredPosition.y);
      allInputField.sizeDelta = new Vector2(allFilterInputPanel.sizeDelta.x - newInputFieldMarginX*2.0f,
          allInputField.sizeDelta.y);

      scrollableTextField.sizeDelta = new Vector2(canvas.rect.width - logPanel.anchoredPosition.x - logFieldMargin -
          UIScale * initialLogEntryRightMargin, scrollableTextField.sizeDelta.y);
      scrollableTextFieldScript.Redraw(false);

      // Clear tag button.
      clearTagButton.anchoredPosition = new Vector2(clearTagButtonOffsetX +
        (tagFilterInputPanel.anchoredPosition.x + tagFilterInputPanel.sizeDelta.x), clearTagButton.anchoredPosition.y);
    }
  }


  //////////////////////////////
  // Monobehaviour functions. //
  //////////////////////////////
  // Initialize core class variables.
  private void Awake() {
    // Counts the scrollable text field, whose initialized callback decrements this. IsInitialized
    // stays false until that callback runs.
    itemsLeftToInitialize = 1;
    commands = new Dictionary<string, CommandCallback>();
    dragBarIsPressed = false;
    canvasGroup = GetComponent<CanvasGroup>();
    canvas = GetComponent<RectTransform>();
    logEntries = new List<DevConsoleLogEntry>();
    tagComparer = new DevConsoleLogTagComparer();
    seqComparer = new DevConsoleLogSeqComparer();
    commandHistory = new LinkedList<string>();
    commandHistoryNode = null;
    logEntrySequence = 0;
    currentCompletionCommand = null;
    blockedChars = new List<char>();
  }

  /// <summary>
  /// Registers all the child game objects for the console and registers built-in commands.
  /// </summary>
  private void Start() {
    // Only a warning is logged. UI input such as buttons and input fields relies on an EventSystem
    // in the scene.
    if (FindObjectsOfType(typeof(UnityEngine.EventSystems.EventSystem)) == null ||
      FindObjectsOfType(typeof(UnityEngine.EventSystems.EventSystem)).Length <= 0) {
      Debug.LogWarning("DevConsole requires an EventSystems.EventSystem but one wasn't found in your scene. Please add one.");
    }

    CanvasScaler cs = GetComponent<CanvasScaler>();
    // Layout is computed in reference-resolution units, so the reference height stands in for the
    // full console height.
    referenceResolutionY = cs.referenceResolution.y;

    // Initial screen dimensions before UI scaling.
    canvasWidth = canvas.rect.width;
    canvasHeight = canvas.rect.height;

    /////////////////////////////////
    // Register all UI components.//
    /////////////////////////////////
    for (int i = 0; i < transform.childCount; i++) {
      switch (transform.GetChild(i).gameObject.name) {
      case "BgPanel":
        bgPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "BgPanelDragBar":
        bgPanelDragBar = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "BgPanelDragBarPressArea":
        bgPanelDragBarPressArea = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "LogPanel":
        logPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "InputPanel":
        inputPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "TagFilterInputPanel":
        tagFilterInputPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "TagFilterFramePanel":
        tagFilterFramePanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "AllFilterFramePanel":
        allFilterFramePanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "AllFilterInputPanel":
        allFilterInputPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "TagLabel":
        tagLabel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        tagLabelText = tagLabel.GetComponent<Text>();
        break;
      case "AllLabel":
        allLabel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        allLabelText = allLabel.GetComponent<Text>();
        break;
      case "CloseButton":
        closeButton = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "ClearTagButton":
        clearTagButton = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "CommandInputField":
        commandInputField = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        // The input field's first child is taken as its text component. The two filter fields
        // expect the placeholder first and the text second, so the child order in the prefab
        // matters.
        commandInputFieldText = commandInputField.transform.GetChild(0).gameObject.GetComponent<Text>();
        commandInputFieldIF = commandInputField.GetComponent<InputField>();
        commandInputFieldText.font = font;
        break;
      case "TagInputField":
        tagInputField = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        tagInputFieldPlaceholder = tagInputField.transform.GetChild(0).gameObject.GetComponent<Text>();
        tagInputFieldText = tagInputField.transform.GetChild(1).gameObject.GetComponent<Text>();
        tagInputFieldIF = tagInputField.GetComponent<InputField>();
        tagInputFieldPlaceholder.font = font;
        tagInputFieldText.font = font;
        break;
      case "AllInputField":
        allInputField = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        allInputFieldPlaceholder = allInputField.transform.GetChild(0).gameObject.GetComponent<Text>();
        allInputFieldText = allInputField.transform.GetChild(1).gameObject.GetComponent<Text>();
        allInputFieldPlaceholder.font = font;
        allInputFieldText.font = font;
        break;
      case "ScrollableTextField":
        scrollableTextField = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        scrollableTextFieldScript = scrollableTextField.GetComponent<ScrollableTextField>();
        break;
      case "Scrollbar":
        scrollbar = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "ClearButton":
        clearButton = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "CompletionPanel":
        completionPanel = transform.GetChild(i).gameObject.GetComponent<RectTransform>();
        break;
      case "CompletionText":
        completionText = transform.GetChild(i).gameObject.GetComponent<Text>();
        completionFitter = completionText.GetComponent<ContentSizeFitter>();
        completionTextTransform = completionText.GetComponent<RectTransform>();
        completionText.font = font;
        break;
      }
    }

    // DragBar related: distances between controls are pretty static.
    DevConsoleDragBar dragBar = bgPanelDragBarPressArea.GetComponent<DevConsoleDragBar>();
    dragBar.RegisterDragBarPress(OnDragBarPressed);
    dragBar.RegisterDragBarRelease(OnDragBarReleased);
    // Offsets are measured from the bar's y position because SetHeightImpl moves everything
    // relative to the bar.
    dragBarPanelOffsetY = bgPanel.offsetMin.y - bgPanelDragBar.anchoredPosition.y;
    dragBarPressAreaOffsetY = bgPanelDragBarPressArea.anchoredPosition.y - bgPanelDragBar.anchoredPosition.y;

    // Register initial values for UI stuff based on given default initial size.
    // After this only pretty much call the Set<uielementname>Impl() functions to change those.
    initialDragBarPanelOffsetY = dragBarPanelOffsetY;
    initialDragBarHeight = bgPanelDragBar.sizeDelta.y;
    initialPressAreaHeight = bgPanelDragBarPressArea.sizeDelta.y;

    initialInputPanelOffset = inputPanel.offsetMin.y - bgPanelDragBar.anchoredPosition.y;
    initialLogPanelY = logPanel.anchoredPosition.y;
    initialInputPanelHeight = inputPanel.sizeDelta.y;
    // The +1 here is matched by the -1 applied in SetUIScaleImpl, so at scale 1 the offset equals
    // the measured distance.
    initialLogPanelBottomOffset = (logPanel.anchoredPosition.y - logPanel.sizeDelta.y) - bgPanelDragBar.anchoredPosition.y
        + 1.0f;
    // The +1 is removed again when the scaled top margin is applied, giving the original position
    // at scale 1.
    initialTopMargin = referenceResolutionY - tagFilterInputPanel.anchoredPosition.y + 1.0f;
    initialTopBarHeight = tagFilterInputPanel.sizeDelta.y;
    initialLabelOffset = referenceResolutionY - tagLabel.anchoredPosition.y;
    initialCloseButtonSize = closeButton.sizeDelta.x;
    initialCloseButtonOffsetY = referenceResolutionY - closeButton.anchoredPosition.y;
    initialCloseButtonOffsetX = closeButton.anchoredPosition.x;

    filterPanelLabelWidth = tagFilterFramePanel.sizeDelta.x - tagFilterInputPanel.sizeDelta.x;
    tagLabelOffset = tagLabel.anchoredPosition.x - (tagFilterInputPanel.sizeDelta.x + tagFilterInputPanel.anchoredPosition.x);
    initialFilterLabelHeight = tagLabel.sizeDelta.y;
    initialFilterLabelWidth = tagLabel.sizeDelta.x;
    initialFilterLabelFontSize = tagLabelText.fontSize;

    initialCommandInputFieldOffset = commandInputField.anchoredPosition.y - bgPanelDragBar.anchoredPosition.y;
    initialInputFieldMarginX = commandInputField.anchoredPosition.x;
    initialInputFieldHeight = commandInputField.sizeDelta.y;
    initialFilterFieldOffsetY = tagInputField.anchoredPosition.y - referenceResolutionY;

    initialLogFieldMargin = scrollableTextField.anchoredPosition.x - logPanel.anchoredPosition.x;
    initialLogFieldOffsetY = scrollableTextField.anchoredPosition.y - (logPanel.anchoredPosition.y - logPanel.sizeDelta.y);
    initialScrollbarMargin = logPanel.anchoredPosition.y - scrollbar.anchoredPosition.y;
    initialScrollbarOffsetX = scrollbar.anchoredPosition.x;
    initialScrollbarWidth = scrollbar.sizeDelta.y;
    initialClearButtonOffsetY = referenceResolutionY - clearButton.anchoredPosition.y;
    initialClearButtonOffsetX = clearButton.anchoredPosition.x;
    // The right margin of the log text is taken from the close button's width.
    initialLogEntryRightMargin = closeButton.sizeDelta.x;

    initialCompletionPanelOffsetY = completionPanel.anchoredPosition.y - bgPanelDragBar.anchoredPosition.y;
    initialClearTagButtonOffsetX = clearTagButton.anchoredPosition.x - (tagFilterInputPanel.anchoredPosition.x +
        tagFilterInputPanel.sizeDelta.x);
    initialClearTagButtonOffsetY = clearTagButton.anchoredPosition.y;

    // Present console once all controls registered and initial values for controls registered.
    SetFontSizeImpl(fontSize);
    SetUIScaleImpl(UIScale);
    SetHeightImpl(defaultHeight);
    SetVisibleImpl(isVisible);
    // Forced once so the filter labels and fields are placed for the starting width.
    CanvasSizeChanged(true, true);  // To adjust initial tag/all filter label positions.
    scrollableTextFieldScript.RegisterInitializedCallback(ScrollableTextFieldInitialized);
    // Built-in commands are registered last. UnregisterAllCommands re-adds them through the same
    // method.
    RegisterBuiltInCommands();
  }

  /// <summary>
  /// Register default commands which all console should have.
  /// </summary>
  private void RegisterBuiltInCommands() {
    RegisterCommandImpl("list", ListCommands, "Print list of all available commands.");
    RegisterCommandImpl("help", PrintHelp, "help <command name>");
    RegisterCommandImpl("console_font_size", ConsoleFontSize, "Set console font size.");
    RegisterCommandImpl("console_opacity", ConsoleOpacity, "Set console opacity. Valid values from 0.1 to 1.0");
    RegisterCommandImpl("email_log", EmailLog, "Email current log output.");
  }

  /// <summary>
  /// Console command for setting the console opacity.
  /// </summary>
  /// <param name="cmd">Unused.</param>
  /// <param name="numArgs">Number of arguments.</param>
  /// <param name="args">Opacity to set.</param>
  private void ConsoleOpacity(string cmd, int numArgs, string[] args) {
    if (numArgs == 0) {
      // With no arguments, this reports the current canvas alpha, which is 0 while the console is
      // hidden.
      Log("console_opacity = " + canvasGroup.alpha);
      return;
    }

    if (numArgs > 1) {
      Log("Invalid arguments.\nUsage: console_opacity opacity");
      return;
    }

    float opacity;
    if (!float.TryParse(args[0], out opacity)) {
      Log("Invalid arguments.\nUsage: console_opacity opacity");
      return;
    }
    SetOpacityImpl(opacity);
  }

  /// <summary>
  /// Console command for setting the console font size.
  /// </summary>
  /// <param name="cmd">Unused.</param>
  /// <param name="numArgs">Number of arguments.</param>
  /// <param name="args">Font size to set.</param>
  private void ConsoleFontSize(string cmd, int numArgs, string[] args) {
    if (numArgs == 0) {
      Log("console_font_size = " + this.fontSize);
      return;
    }

    if (numArgs > 1) {
      Log("Invalid arguments.\nUsage: console_font_size font_size");
      return;
    }

    float fontSize;
    if (!float.TryParse(args[0], out fontSize)) {
      Log("Invalid arguments.\nUsage: console_font_size font_size");
      return;
    }
    if (fontSize < 8) {
      Log("Unable to set font size to less than 8.");
      return;
    }
    SetFontSizeImpl(fontSize);
    scrollableTextFieldScript.Redraw(false);
  }

  /// <summary>
  /// Console command for listing all available commands.
  /// </summary>
  /// <param name="cmd">Unused.</param>
  /// <param name="numArgs">Unused.</param>
  /// <param name="args">Unused.</param>
  private void ListCommands(string cmd, int numArgs, string[] args) {
    Log("Command list:");
    // Keys are sorted so the list is alphabetical. The {0,-15} format pads names to 15 characters
    // to align the help column.
    var keys = commands.Keys.ToList();
    keys.Sort();
    for(int i = 0; i < keys.Count; i++) {
      Log(string.Format("{0,-15} -- {1}", keys[i], GetHelp(keys[i])));
    }
  }

  /// <summary>
  /// Console command for listing help regarding a command
  /// </summary>
  /// <param name="cmd">Unused.</param>
  /// <param name="numArgs">Number of arguments.</param>
  /// <param name="args">Command to get help for.</param>
  private void PrintHelp(string cmd, int numArgs, string[] args) {
    if (numArgs <= 0) {
      Log("To get help use 'help <command>'");
    } else {
      // Only the first argument is used, and no lowercasing is applied here.
      Log(GetHelp(args[0]));
    }
  }

  public string GetHelp(string cmd) {
    // Missing help and empty help text both produce the same fallback message.
    if (!help.ContainsKey(cmd) || string.IsNullOrEmpty(help[cmd])) {
      return string.Format("Help not provided for:{0}", cmd);
    } else {
      return help[cmd];
    }
  }

  /// <summary>
  /// Console command for dynamically emailing the Log.
  /// </summary>
  /// <param name="cmd">Unused.</param>
  /// <param name="numArgs">Unused.</param>
  /// <param name="args">Optional email address and subject.</param>
  private void EmailLog(string cmd, int numArgs, string[] args) {
    // Arguments are null when none were given, so both the null and the length checks are needed.
    if (args != null && args.Length > 2) {
      Log("Invalid arguments.\nUsage: email_log [email] [subject]");
      return;
    }

    string email = string.Empty;
    string subject = string.Empty;
    if (args != null) {
      if (args.Length == 1) {
        email = args[0];
      } else if (args.Length == 2) {
        email = args[0];
        // A subject is added only when an address is also given, as the query part after the
        // address.
        subject = "?subject=" + args[1];
      }
    }

    // The log text goes in as the body; with no arguments the URL names no address.
    Application.OpenURL("mailto:" + email + subject + (subject.Length > 0 ? "&" : "?") + "body=" +
        System.Uri.EscapeDataString(GetLogTextImpl()));
  }

  /// <summary>
  /// Called by the scrollable text field when it's initialized.
  /// </summary>
  private void ScrollableTextFieldInitialized() {
    itemsLeftToInitialize--;
  }

  /// <summary>
  /// Monobehaviour update function which initializes console callback and resizes UI controls.
  /// </summary>
  private void Update() {
    bool canvasWidthChanged = false;
    bool canvasHeightChanged = false;

    // Sizes are compared with the last stored values. They are updated before CanvasSizeChanged
    // runs, because its layout reads canvasWidth.
    if (canvas.rect.width != canvasWidth) {
      canvasWidthChanged = true;
    }

    if (canvas.rect.height != canvasHeight) {
      canvasHeightChanged = true;
    }

    if (canvasWidthChanged || canvasHeightChanged) {
      canvasWidth = canvas.rect.width;
      canvasHeight = canvas.rect.height;
      CanvasSizeChanged(canvasWidthChanged, canvasHeightChanged);
    }

    // Update drag bar if pressed.
    if (dragBarIsPressed && Screen.width > 0) {
      // The mouse movement in pixels is converted to a fraction of the screen height. Moving down
      // by 108 pixels on a 1080-pixel screen gives -0.1, which adds 0.1 to the console height.
      float currDragBarPressedY = (Input.mousePosition.y - dragBarPressedAtMouseY)/Screen.height;
      SetHeightImpl(1.0f - (pointerDownAtDragBarY + currDragBarPressedY));
    }

    if (initializedCallback != null) {
      // The callback fires once, on the first frame after initialization completes, and is then
      // cleared.
      if (itemsLeftToInitialize <= 0) {
        initializedCallback();
        initializedCallback = null;
      }
    }

    // Completion check.
    if (commandInputFieldIF.isFocused) {
      if (Input.GetKeyDown(KeyCode.Tab)) {
        if (currentCompletionCommand != null) {
          commandInputFieldIF.text = currentCompletionCommand;
          commandInputFieldIF.caretPosition = commandInputFieldIF.text.Length;
        }
      } else if (Input.GetKeyDown(KeyCode.UpArrow)) {
        if (commandHistoryNode != null) {
          commandInputFieldIF.text = commandHistoryNode.Value;
          commandInputFieldIF.caretPosition = commandInputFieldIF.text.Length;

          // Unity 4 does not move the caret just by assigning text, so the field is re-enabled below.
          if (Application.unityVersion[0] ==  '4') {
            commandInputFieldIF.enabled = false;
          }

          // Up arrow shows the current history entry and then steps back. At the oldest entry it
          // stays there and keeps showing that entry.
          if (commandHistoryNode.Previous != null) {
            commandHistoryNode = commandHistoryNode.Previous;
          }
        }
      } else if (Input.GetKeyDown(KeyCode.DownArrow)) {
        // Down arrow steps forward. Past the newest entry it clears the input instead.
        if (commandHistoryNode != null && commandHistoryNode.Next != null) {
          commandHistoryNode = commandHistoryNode.Next;
          commandInputFieldIF.text = commandHistoryNode.Value;
          commandInputFieldIF.caretPosition = commandInputFieldIF.text.Length;

          if (Application.unityVersion[0] ==  '4') { commandInputFieldIF.enabled = false; }
        } else {
          commandInputFieldIF.text = string.Empty;
        }
      }
    }

    if (Application.unityVersion[0] == '4') {
      if (!commandInputFieldIF.enabled) {
        commandInputFieldIF.enabled = true;
        commandInputFieldIF.ActivateInputField();
        StartCoroutine(MoveTextEnd_NextFrame());
      }
    }
  }

  private IEnumerator MoveTextEnd_NextFrame() {
    // Waits one frame so the caret move happens after the reactivated field has refreshed.
    yield return 0;
    commandInputFieldIF.MoveTextEnd(false);
  }
}
