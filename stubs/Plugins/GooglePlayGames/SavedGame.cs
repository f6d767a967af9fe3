// Stand-in for Google Play Games saved games (GooglePlayGames.BasicApi.SavedGame, reached through
// PlayGamesPlatform.Instance.SavedGame): each saved game is kept as files in a folder under
// Application.persistentDataPath instead of in the player's Google account.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// Only two of the plugin's statuses exist here. The plugin also reports timeout, internal and
    /// authentication errors, but no call in this stub can produce them.
    /// </summary>
    public enum SavedGameRequestStatus
    {
        Success = 1,
        BadInputError = -4
    }

    public enum SelectUIStatus
    {
        SavedGameSelected = 1,
        UserClosedUI = 2
    }

    /// <summary>Where a read may come from; the folder has no cache, so both read the folder.</summary>
    public enum DataSource
    {
        ReadCacheOrNetwork = 1,
        ReadNetworkOnly = 2
    }

    /// <summary>How two cloud versions of one save are merged; one folder never holds two versions.</summary>
    public enum ConflictResolutionStrategy
    {
        UseMostRecentlySaved = 5
    }

    public interface ISavedGameMetadata
    {
        /// <summary>Only an open save can be read or committed.</summary>
        bool IsOpen { get; }
        string Filename { get; }
    }

    /// <summary>The metadata changes written with a commit.</summary>
    public struct SavedGameMetadataUpdate
    {
        private bool m_descriptionUpdated;
        private string m_newDescription;

        public bool IsDescriptionUpdated { get { return m_descriptionUpdated; } }
        public string UpdatedDescription { get { return m_newDescription; } }

        public struct Builder
        {
            private bool m_descriptionUpdated;
            private string m_newDescription;

            public Builder WithUpdatedDescription(string description)
            {
                m_newDescription = description;
                m_descriptionUpdated = true;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                SavedGameMetadataUpdate update = new SavedGameMetadataUpdate();
                update.m_descriptionUpdated = m_descriptionUpdated;
                update.m_newDescription = m_newDescription;
                return update;
            }
        }
    }

    public interface ISavedGameClient
    {
        /// <summary>Opens the named save, creating an empty one when none exists.</summary>
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);

        /// <summary>Writes the data and metadata; the save is closed again afterwards.</summary>
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

        void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

        void Delete(ISavedGameMetadata metadata);

        /// <summary>Google's save picker; nobody can pick here, so it reports the picker closed.</summary>
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }

    /// <summary>
    /// The saves as files: "name.save" holds the data and "name.description" the description.
    /// Callbacks are made before each call returns.
    /// </summary>
    internal sealed class FolderSavedGameClient : ISavedGameClient
    {
        private const string DATA_EXTENSION = ".save";
        private const string DESCRIPTION_EXTENSION = ".description";

        private static string Folder
        {
            get
            {
                string folder = Path.Combine(Application.persistentDataPath, "SavedGames");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Opening always succeeds here and accepts any filename as part of a path. The plugin
        /// limits names to 1–100 characters from a restricted set and can fail.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            if (!File.Exists(DataPath(filename)))
            {
                File.WriteAllBytes(DataPath(filename), new byte[0]);
            }
            completedCallback(SavedGameRequestStatus.Success, ReadMetadata(filename, true));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (metadata == null || !metadata.IsOpen)
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, File.ReadAllBytes(DataPath(metadata.Filename)));
        }

        /// <summary>
        /// Only the description is written here; cover images and played time, which the plugin's
        /// metadata updates can carry, do not exist in this stub.
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null)
            {
                callback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            File.WriteAllBytes(DataPath(metadata.Filename), updatedBinaryData);
            if (updateForMetadata.IsDescriptionUpdated)
            {
                File.WriteAllText(DescriptionPath(metadata.Filename), updateForMetadata.UpdatedDescription ?? string.Empty);
            }
            callback(SavedGameRequestStatus.Success, ReadMetadata(metadata.Filename, false));
        }

        public void FetchAllSavedGames(DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback)
        {
            List<ISavedGameMetadata> saves = new List<ISavedGameMetadata>();
            foreach (string path in Directory.GetFiles(Folder, "*" + DATA_EXTENSION))
            {
                saves.Add(ReadMetadata(Path.GetFileNameWithoutExtension(path), false));
            }
            callback(SavedGameRequestStatus.Success, saves);
        }

        public void Delete(ISavedGameMetadata metadata)
        {
            File.Delete(DataPath(metadata.Filename));
            File.Delete(DescriptionPath(metadata.Filename));
        }

        public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
        {
            callback(SelectUIStatus.UserClosedUI, null);
        }

        private static string DataPath(string filename)
        {
            return Path.Combine(Folder, filename + DATA_EXTENSION);
        }

        private static string DescriptionPath(string filename)
        {
            return Path.Combine(Folder, filename + DESCRIPTION_EXTENSION);
        }

        private static ISavedGameMetadata ReadMetadata(string filename, bool isOpen)
        {
            return new Metadata(filename, isOpen);
        }

        private sealed class Metadata : ISavedGameMetadata
        {
            public Metadata(string filename, bool isOpen)
            {
                Filename = filename;
                IsOpen = isOpen;
            }

            public bool IsOpen { get; private set; }
            public string Filename { get; private set; }
        }
    }
}
