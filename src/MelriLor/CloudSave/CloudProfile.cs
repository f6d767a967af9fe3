namespace MelriLor.CloudSave
{
    /// <summary>
    /// One side of a save conflict: the progress summary, the exported profile, and whether it is
    /// the copy on this device.
    /// </summary>
    public class CloudProfile
    {
        public CloudProfile(ICloudSaveIdentifier cloudIdentifier, byte[] profileSaveData, bool isLocal)
        {
            CloudIdentifier = cloudIdentifier;
            ProfileSaveData = profileSaveData;
            IsLocal = isLocal;
        }

        public ICloudSaveIdentifier CloudIdentifier { get; private set; }

        /// <summary>
        /// The profile as exported from key-value storage, ready to import.
        /// </summary>
        public byte[] ProfileSaveData { get; private set; }

        public bool IsLocal { get; private set; }

        public override string ToString()
        {
            return (IsLocal ? "local " : "cloud ") + CloudIdentifier;
        }
    }
}
