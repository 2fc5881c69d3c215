/*
 * Keeps save files in an in-memory dictionary keyed by filename, reports the cloud as always
 * enabled, and calls each callback synchronously before the method returns, so nothing outlives
 * this object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.BasicApi;
using UniRx;

namespace GalriVo.DWU
{
    public class SSCloudSavingDummy : ISSCloudSaving
    {
        private static SSCloudSavingDummy instance;
        
        // local cloud storage
        private Dictionary<string, string> cloudStorage = new Dictionary<string, string>();

        public SSCloudSavingDummy()
        {
        }

        /// <summary>
        /// Creates the shared instance lazily on the first call; because the constructor stays
        /// public, code that uses new gets a separate, empty store instead.
        /// </summary>
        public static SSCloudSavingDummy GetInstance()
        {
            if (instance == null) {
                instance = new SSCloudSavingDummy();
            }

            return instance;
        }

        public void Init()
        {
        }

        public void IsCloudEnabled(Action<bool> callback, Action<string> onError)
        {
            callback(true);
        }

        public void FileExists(string filename, Action<bool> callback, Action<string> onError)
        {
            callback(cloudStorage.ContainsKey(filename));
        }

        public void Read(string filename, Action<string> callback, Action<string> onError)
        {
            // A missing file reads as an empty string, not an error, so callers cannot tell it
            // from a file written with empty data; onError is never called here.
            if (cloudStorage.ContainsKey(filename)) {
                callback(cloudStorage[filename]);
            } else {
                callback(string.Empty);
            }
        }

        public void Write(string filename, string data, Action<bool> callback, Action<string> onError)
        {
            // Adds or overwrites, so two writes to one name keep only the last data.
            if (!cloudStorage.ContainsKey(filename)) {
                cloudStorage.Add(filename, data);
            } else {
                cloudStorage[filename] = data;
            }

            callback(true);
        }
    }
}
