/*
 * Stores and reads strings in Unity PlayerPrefs, using the filename as the key.
 */
using UnityEngine;

public class PlayerPrefsStore {

    public PlayerPrefsStore() { }
    public static void Write(string filename, string data) {
        PlayerPrefs.SetString(filename, data);
    }

    public static string Read(string filename) {
        // An unknown key yields PlayerPrefs' default empty string.
        return PlayerPrefs.GetString(filename);
    }
}
