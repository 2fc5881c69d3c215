// Stand-in for the Google Play expansion-file (OBB) downloader plugin: the game's data is already present in
// Application.dataPath, so the main expansion path is that folder (null if it is missing) and the expansion folder
// is the one holding it. Nothing is downloaded and no licence key is made or checked; PublicKey is only kept.
using System.IO;
using UnityEngine;

public interface IGooglePlayObbDownloader
{
    string PublicKey { get; set; }
    void FetchOBB();
    string GetExpansionFilePath();
    string GetMainOBBPath();
}

public static class GooglePlayObbDownloadManager
{
    static IGooglePlayObbDownloader s_Downloader;

    public static IGooglePlayObbDownloader GetGooglePlayObbDownloader()
    {
        return s_Downloader ?? (s_Downloader = new PresentDataDownloader());
    }

    class PresentDataDownloader : IGooglePlayObbDownloader
    {
        public string PublicKey { get; set; }

        public void FetchOBB()
        {
            Debug.Log("[OBB] nothing to fetch: game data " + (GetMainOBBPath() ?? "missing"));
        }

        public string GetExpansionFilePath()
        {
            return Path.GetDirectoryName(Application.dataPath.TrimEnd('/', '\\'));
        }

        public string GetMainOBBPath()
        {
            return Directory.Exists(Application.dataPath) ? Application.dataPath : null;
        }
    }
}
