using System;

namespace MelriLor.CloudSave
{
    /// <summary>
    /// The game's side of cloud save: what a save holds, how it is described and how the player
    /// chooses between two saves.
    /// </summary>
    public interface ICloudSaveFactory
    {
        /// <summary>
        /// An identifier of the progress currently in the game.
        /// </summary>
        ICloudSaveIdentifier CreateIdentifierFromGame();

        /// <summary>
        /// An empty identifier to fill from a stored save.
        /// </summary>
        ICloudSaveIdentifier CreateBlankIdentifier();

        /// <summary>
        /// The current profile as the bytes a save holds.
        /// </summary>
        byte[] GetCurrentProfileData();

        string GetSaveDescription();

        /// <summary>
        /// Lets the player choose between the two profiles; the choice is handed to
        /// onSelectedCallback.
        /// </summary>
        void ShowConflictResolution(CloudProfile localProfile, CloudProfile serverProfile, Action<CloudProfile> onSelectedCallback);

        /// <summary>
        /// Title of the platform's own save picker.
        /// </summary>
        string GetAndroidPopupTitle();
    }
}
