/*
 * Holds one console log line with its tag, text, colours and a sequence number, plus two comparers
 * that order entries by tag string or by sequence when sorting lists of entries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DevConsoleLogEntry {
  public string tag;
  public string text;
  public Color tagColor;
  public Color textColor;
  public long sequence;
}

public class DevConsoleLogTagComparer : IComparer<DevConsoleLogEntry> {
  public int Compare(DevConsoleLogEntry x, DevConsoleLogEntry y) {
    return Comparer<string>.Default.Compare(x.tag, y.tag);
  }
}

public class DevConsoleLogSeqComparer : IComparer<DevConsoleLogEntry> {
  public int Compare(DevConsoleLogEntry x, DevConsoleLogEntry y) {
    return Comparer<long>.Default.Compare(x.sequence, y.sequence);
  }

}
