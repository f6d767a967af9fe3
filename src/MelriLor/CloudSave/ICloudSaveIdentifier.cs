using System.Collections.Generic;

namespace MelriLor.CloudSave
{
    /// <summary>
    /// Summary of the progress in a save, kept beside the save so two saves can be ranked without
    /// loading either.
    /// </summary>
    public interface ICloudSaveIdentifier
    {
        Dictionary<string, object> ToDictionary();

        /// <summary>
        /// Fills the identifier from what ToDictionary wrote.
        /// </summary>
        void PopulateFromData(Dictionary<string, object> dataValues);

        /// <summary>
        /// Above 0 when this save is further on than the other, below 0 when it is behind, 0 when
        /// neither ranks higher.
        /// </summary>
        int CompareTo(ICloudSaveIdentifier other);
    }
}
