/*
 * Keeps the local profile in one Google Play Games saved game and reads it back for ranking. Load
 * reads the save from the network and yields each frame until the read's callback has run. A
 * readable profile goes to OfferIfAhead. SaveCurrent packs the profile and commits it under a new
 * description, and raises the change event only on success. ShowSaveSelectionUI reads the save the
 * player picks and passes it to ResolveConflict together with a fresh local profile. Pack and
 * Unpack share one binary layout, and Initialise must run before any other call because every
 * method uses m_savedGames.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;

namespace MelriLor.CloudSave
{
    /// <summary>
    /// Cloud save in Google Play Games saved games. One saved game holds the progress identifier
    /// followed by the exported profile, so a loaded copy is ranked before it is offered.
    /// </summary>
    public sealed class GooglePlayCloudSavePlatform : ACloudSavePlatform
    {
        /// <summary>
        /// SaveCurrent writes this save and Load reads it; a save picked in the UI is read by its
        /// own filename instead.
        /// </summary>
        private const string SAVE_NAME = "profile";

        /// <summary>
        /// The picker lists the one save the game keeps.
        /// </summary>
        private const uint MAX_SAVES_SHOWN = 1;

        /// <summary>
        /// Null until Initialise runs; every other method dereferences it.
        /// </summary>
        private ISavedGameClient m_savedGames;

        public override void Initialise()
        {
            m_savedGames = PlayGamesPlatform.Instance.SavedGame;
        }

        public override IEnumerator Load()
        {
            // Only the ReadSave callback sets this, so the loop below ends just after the
            // callback, whether it ran at once or on a later frame.
            bool finished = false;
            ReadSave(SAVE_NAME, (cloudProfile) =>
            {
                if (cloudProfile != null)
                {
                    OfferIfAhead(cloudProfile);
                }
                finished = true;
            });

            while (!finished)
            {
                yield return null;
            }
        }

        public override void SaveCurrent()
        {
            // The profile is taken now, not when the save has been opened.
            byte[] data = Pack(CreateLocalProfile());
            // The description is also taken now, so the commit carries the profile and description
            // as they were when SaveCurrent was called.
            SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder()
                .WithUpdatedDescription(Factory.GetSaveDescription())
                .Build();

            // A failed open is only logged. Nothing is retried, nothing is committed and no change
            // event is raised.
            m_savedGames.OpenWithAutomaticConflictResolution(SAVE_NAME, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseMostRecentlySaved, (status, metadata) =>
            {
                if (status != SavedGameRequestStatus.Success)
                {
                    CloudSaveLog.Log("SaveCurrent: open failed: " + status);
                    return;
                }

                // The packed bytes replace the whole save. The event fires only when the commit
                // reports Success.
                m_savedGames.CommitUpdate(metadata, update, data, (commitStatus, committed) =>
                {
                    CloudSaveLog.Log("SaveCurrent: " + commitStatus);
                    if (commitStatus == SavedGameRequestStatus.Success)
                    {
                        RaiseCloudSaveChanged();
                    }
                });
            });
        }

        /// <summary>
        /// A save picked by the player is always offered, whichever ranks higher.
        /// </summary>
        public override void ShowSaveSelectionUI()
        {
            // Shows at most one save, with the create and delete options off; a closed or
            // cancelled picker ends here without reading.
            m_savedGames.ShowSelectSavedGameUI(Factory.GetAndroidPopupTitle(), MAX_SAVES_SHOWN, false, false, (status, metadata) =>
            {
                if (status != SelectUIStatus.SavedGameSelected)
                {
                    return;
                }

                ReadSave(metadata.Filename, (cloudProfile) =>
                {
                    if (cloudProfile != null)
                    {
                        // A null result, from a failed read or an empty save, is ignored.
                        // Otherwise the local side is a fresh snapshot taken when the read
                        // completes.
                        ResolveConflict(CreateLocalProfile(), cloudProfile);
                    }
                });
            });
        }

        public override void DeleteAllSaves()
        {
            // A failed fetch deletes nothing. Each Delete is issued without waiting for, or
            // checking, a result.
            m_savedGames.FetchAllSavedGames(DataSource.ReadNetworkOnly, (status, saves) =>
            {
                if (status != SavedGameRequestStatus.Success)
                {
                    return;
                }

                foreach (ISavedGameMetadata save in saves)
                {
                    m_savedGames.Delete(save);
                }
            });
        }

        /// <summary>
        /// Hands over the named save as a cloud profile, or null when it cannot be read or holds
        /// nothing yet.
        /// </summary>
        private void ReadSave(string filename, System.Action<CloudProfile> onRead)
        {
            // Reads always go to the network. A failed open hands null to the caller so that it
            // can still finish, which Load's wait loop depends on.
            m_savedGames.OpenWithAutomaticConflictResolution(filename, DataSource.ReadNetworkOnly, ConflictResolutionStrategy.UseMostRecentlySaved, (status, metadata) =>
            {
                if (status != SavedGameRequestStatus.Success)
                {
                    CloudSaveLog.Log("ReadSave: open failed: " + status);
                    onRead(null);
                    return;
                }

                m_savedGames.ReadBinaryData(metadata, (readStatus, data) =>
                {
                    // Opening a save that did not exist can leave it empty, so a first Load finds
                    // zero bytes here and offers nothing.
                    if (readStatus != SavedGameRequestStatus.Success || data == null || data.Length == 0)
                    {
                        CloudSaveLog.Log("ReadSave: nothing read: " + readStatus);
                        onRead(null);
                        return;
                    }

                    onRead(Unpack(data));
                });
            });
        }

        /// <summary>
        /// The identifier's values as key and text pairs, then the profile's length and bytes.
        /// </summary>
        private static byte[] Pack(CloudProfile profile)
        {
            // Every value is written as invariant-culture text, so Unpack returns only strings and
            // PopulateFromData must parse them back; a number 3 comes back as "3".
            Dictionary<string, object> identifierData = profile.CloudIdentifier.ToDictionary();

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Layout example: one entry "v" with value 3 and a 5-byte profile are written as
                // int32 1, length-prefixed "v", length-prefixed "3", int32 5, then the 5 bytes.
                writer.Write(identifierData.Count);
                foreach (KeyValuePair<string, object> pair in identifierData)
                {
                    writer.Write(pair.Key);
                    writer.Write(System.Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                }

                writer.Write(profile.ProfileSaveData.Length);
                writer.Write(profile.ProfileSaveData);
                writer.Flush();

                return stream.ToArray();
            }
        }

        private CloudProfile Unpack(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                Dictionary<string, object> identifierData = new Dictionary<string, object>();
                // Fields are read in the order Pack wrote them; if a key appears twice, the later
                // value wins. Data that ends early makes ReadInt32 or ReadString throw, and
                // nothing here catches it.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    identifierData[key] = reader.ReadString();
                }

                // ReadBytes returns fewer bytes, instead of throwing, if the stream ends before
                // the stated length.
                byte[] profileData = reader.ReadBytes(reader.ReadInt32());

                ICloudSaveIdentifier identifier = Factory.CreateBlankIdentifier();
                identifier.PopulateFromData(identifierData);

                return new CloudProfile(identifier, profileData, false);
            }
        }
    }
}
