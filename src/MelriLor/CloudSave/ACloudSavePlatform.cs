using System;
using System.Collections;

namespace MelriLor.CloudSave
{
    /// <summary>
    /// What every cloud save platform shares: the game's factory, the conflict between a cloud
    /// save and the profile on this device, and the events the game listens to. A platform with
    /// no cloud keeps the empty picker and delete.
    /// </summary>
    public abstract class ACloudSavePlatform : ICloudSavePlatform
    {
        public event Action<CloudProfile> OnCloudConflictResolved;
        public event Action OnCloudSaveChanged;

        public bool IsResolvingConflict { get; private set; }

        /// <summary>
        /// Set by CloudSaveManager before Initialise.
        /// </summary>
        internal ICloudSaveFactory Factory { get; set; }

        public abstract void Initialise();

        public abstract IEnumerator Load();

        public abstract void SaveCurrent();

        public virtual void ShowSaveSelectionUI()
        {
        }

        public virtual void DeleteAllSaves()
        {
        }

        /// <summary>
        /// The profile on this device as it would be saved now.
        /// </summary>
        protected CloudProfile CreateLocalProfile()
        {
            return new CloudProfile(Factory.CreateIdentifierFromGame(), Factory.GetCurrentProfileData(), true);
        }

        /// <summary>
        /// Offers a loaded cloud save only when the identifier rules rank it ahead of the profile
        /// on this device; otherwise the device's profile stands and the next save replaces the
        /// cloud copy.
        /// </summary>
        protected void OfferIfAhead(CloudProfile cloudProfile)
        {
            CloudProfile localProfile = CreateLocalProfile();

            if (cloudProfile.CloudIdentifier.CompareTo(localProfile.CloudIdentifier) > 0)
            {
                ResolveConflict(localProfile, cloudProfile);
            }
        }

        /// <summary>
        /// Asks the player to choose; saving waits until the choice is made.
        /// </summary>
        protected void ResolveConflict(CloudProfile localProfile, CloudProfile cloudProfile)
        {
            CloudSaveLog.Log("Conflict: " + localProfile + " / " + cloudProfile);
            IsResolvingConflict = true;
            Factory.ShowConflictResolution(localProfile, cloudProfile, OnProfileSelected);
        }

        protected void RaiseCloudSaveChanged()
        {
            if (OnCloudSaveChanged != null)
            {
                OnCloudSaveChanged();
            }
        }

        private void OnProfileSelected(CloudProfile selected)
        {
            IsResolvingConflict = false;

            if (OnCloudConflictResolved != null)
            {
                OnCloudConflictResolved(selected);
            }

            // Keeping the device's profile replaces the cloud copy that lost, so the same choice
            // is not asked again on the next load.
            if (selected.IsLocal)
            {
                SaveCurrent();
            }
        }
    }
}
