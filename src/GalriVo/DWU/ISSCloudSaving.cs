using System;

namespace GalriVo.DWU
{
    /// <summary>
    /// Cloud save storage; every answer comes through a callback, or onError with a message.
    /// </summary>
    public interface ISSCloudSaving
    {
        void Init();
        void IsCloudEnabled(Action<bool> callback, Action<string> onError);
        void FileExists(string filename, Action<bool> callback, Action<string> onError);
        void Read(string filename, Action<string> callback, Action<string> onError);
        void Write(string filename, string data, Action<bool> callback, Action<string> onError);
    }
}
