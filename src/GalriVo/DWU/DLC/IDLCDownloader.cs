using System;
using System.Collections;

namespace GalriVo.DWU.DLC {
    /// <summary>
    /// Downloads DLC files: StartDownload runs as a coroutine reporting (file count, file index,
    /// fraction) and calls onComplete at the end.
    /// </summary>
    public interface IDLCDownloader {
        IEnumerator StartDownload(Action<int, int, float> progress, Action onComplete);
        IObservable<byte[]> DownloadFile(string token, string filename, Action<float> progress = null);
        IObservable<string> GetToken(TokenRequest req);
    }
}
