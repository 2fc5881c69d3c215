// Stand-in for the Google Play Games plugin's saved games (GooglePlayGames.BasicApi.SavedGame): each saved game is a
// file under Application.persistentDataPath/PlayGamesSavedGames, reached only while the local player is signed in.
// Every request answers at once, inside the call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Stores, lists, reads and commits saved games as plain files, checking sign-in first and, for
    /// reads and commits, that the metadata came open from this client; the plugin's metadata
    /// interface also exposes IsOpen, description and played time, which this one leaves out.
    /// </summary>
    public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3, BadInputError = -4 }
    public enum ConflictResolutionStrategy { UseOriginal }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public interface ISavedGameClient
    {
        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    public struct SavedGameMetadataUpdate
    {
        string m_Description;
        public string UpdatedDescription { get { return m_Description; } }

        public class Builder
        {
            string m_Description;
            public Builder WithUpdatedDescription(string description) { m_Description = description; return this; }
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate { m_Description = m_Description }; }
        }
    }

    class SavedGameMetadata : ISavedGameMetadata
    {
        public SavedGameMetadata(string filename, bool isOpen) { Filename = filename; IsOpen = isOpen; }
        public string Filename { get; private set; }
        public bool IsOpen { get; private set; }
    }

    class SavedGameClient : ISavedGameClient
    {
        // The service's rule for names: 1 to 100 of these characters.
        static readonly Regex s_ValidName = new Regex(@"^[a-zA-Z0-9\-._~]{1,100}$");
        readonly Func<bool> m_SignedIn;

        public SavedGameClient(Func<bool> signedIn) { m_SignedIn = signedIn; }

        static string Folder { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayGamesSavedGames"); } }

        public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
        {
            if (!m_SignedIn())
            {
                callback(SavedGameRequestStatus.AuthenticationError, new List<ISavedGameMetadata>());
                return;
            }
            List<ISavedGameMetadata> files = Directory.Exists(Folder)
                ? Directory.GetFiles(Folder).OrderBy(f => f).Select(f => (ISavedGameMetadata)new SavedGameMetadata(System.IO.Path.GetFileName(f), false)).ToList()
                : new List<ISavedGameMetadata>();
            callback(SavedGameRequestStatus.Success, files);
        }

        /// <summary>
        /// The source and conflict strategy are ignored and opening creates nothing; the plugin
        /// resolves conflicts by the strategy given.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!m_SignedIn()) callback(SavedGameRequestStatus.AuthenticationError, null);
            else if (filename == null || !s_ValidName.IsMatch(filename) || filename.Trim('.').Length == 0) callback(SavedGameRequestStatus.BadInputError, null);
            else callback(SavedGameRequestStatus.Success, new SavedGameMetadata(filename, true));
        }

        /// <summary>An opened saved game that was never committed reads as no bytes.</summary>
        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            SavedGameRequestStatus status = Check(metadata);
            if (status != SavedGameRequestStatus.Success)
            {
                completedCallback(status, null);
                return;
            }
            string path = System.IO.Path.Combine(Folder, metadata.Filename);
            completedCallback(status, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
        }

        /// <summary>Replaces the saved game's bytes; the metadata handed back is closed.</summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status = Check(metadata);
            if (status != SavedGameRequestStatus.Success || updatedBinaryData == null)
            {
                callback(status == SavedGameRequestStatus.Success ? SavedGameRequestStatus.BadInputError : status, null);
                return;
            }
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(System.IO.Path.Combine(Folder, metadata.Filename), updatedBinaryData);
            // The description is only logged, never kept with the file, unlike the plugin, which
            // stores it in the saved game's metadata.
            Debug.Log("[PlayGames] saved game " + metadata.Filename + " committed (" + updatedBinaryData.Length + " bytes): " + updateForMetadata.UpdatedDescription);
            callback(SavedGameRequestStatus.Success, new SavedGameMetadata(metadata.Filename, false));
        }

        SavedGameRequestStatus Check(ISavedGameMetadata metadata)
        {
            if (!m_SignedIn()) return SavedGameRequestStatus.AuthenticationError;
            SavedGameMetadata opened = metadata as SavedGameMetadata;
            return opened != null && opened.IsOpen ? SavedGameRequestStatus.Success : SavedGameRequestStatus.BadInputError;
        }
    }
}
