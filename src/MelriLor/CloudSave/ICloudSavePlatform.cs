using System;
using System.Collections;

namespace MelriLor.CloudSave
{
    /// <summary>
    /// A place saves are kept off the device.
    /// </summary>
    public interface ICloudSavePlatform
    {
        /// <summary>
        /// Raised with the profile the player chose after a conflict; the game then loads it.
        /// </summary>
        event Action<CloudProfile> OnCloudConflictResolved;

        /// <summary>
        /// Raised after the save in the cloud has been replaced.
        /// </summary>
        event Action OnCloudSaveChanged;

        /// <summary>
        /// True while the player is choosing between two saves; nothing is saved meanwhile.
        /// </summary>
        bool IsResolvingConflict { get; }

        /// <summary>
        /// Reads the cloud save and offers it when it is further on than the game.
        /// </summary>
        IEnumerator Load();

        /// <summary>
        /// Replaces the cloud save with the current profile.
        /// </summary>
        void SaveCurrent();

        /// <summary>
        /// Opens the platform's own save picker; a picked save is offered against the game's.
        /// </summary>
        void ShowSaveSelectionUI();

        void DeleteAllSaves();
    }
}
