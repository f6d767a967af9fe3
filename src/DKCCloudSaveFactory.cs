/*
 * Supplies the cloud save system with game-specific parts: identifiers that are filled from
 * current game stats or left blank, the exported key-value profile bytes, a save description, the
 * conflict dialog through a helper, and a localised Android popup title.
 */
using System;
using MelriLor.CloudSave;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Localisation;

public class DKCCloudSaveFactory : ICloudSaveFactory
{
    public ICloudSaveIdentifier CreateIdentifierFromGame()
    {
        DKCCloudSaveIdentifier identifier = new DKCCloudSaveIdentifier();
        identifier.PopulateValuesFromGame();

        return identifier;
    }

    public ICloudSaveIdentifier CreateBlankIdentifier()
    {
        DKCCloudSaveIdentifier identifier = new DKCCloudSaveIdentifier();

        return identifier;
    }

    public byte[] GetCurrentProfileData()
    {
        // The profile data is the whole key-value store, exported as one byte array.
        return MelriLor.Core.Storage.KeyValueStorage.Instance.Export();
    }

    public string GetSaveDescription()
    {
        DateTime now = DateTime.Now;

        // Local time, with hours that have no leading zero, followed by day/month/year.
        return now.ToString("h:mm:ss d/MM/yyyy");
    }

    public void ShowConflictResolution(CloudProfile localProfile, CloudProfile serverProfile, Action<CloudProfile> onSelectedCallback)
    {
        SingletonInstance<DKCCloudSaveHelper>.Instance.ShowConflictResolution(localProfile, serverProfile, onSelectedCallback);
    }

    public string GetAndroidPopupTitle()
    {
        return Singleton<Localisation>.Instance.Translate("CLOUD_SAVE");
    }

    public bool IsQuitting
    {
        get
        {
            return false;
        }
    }
}
