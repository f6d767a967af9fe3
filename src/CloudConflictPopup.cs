/*
 * Lets the player resolve a cloud save conflict in two steps. Picking the device or cloud profile
 * opens a confirmation panel showing that profile, and confirming hands it to the conflict's
 * callback and closes the popup. The conflict is read once in Awake; with none active, the popup
 * logs an error and closes itself. m_selectedProfile holds the pending choice between opening and
 * confirming.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor;
using MelriLor.Core;
using MelriLor.CloudSave;

/// <summary>
/// A popup showing two cloud save profiles that exist in conflict, allowing the user to choose which they want.
/// </summary>
public class CloudConflictPopup : Popup
{
    [SerializeField]
    private CloudProfileUI m_localUI;

    [SerializeField]
    private CloudProfileUI m_serverUI;

    [SerializeField]
    private CloudProfileUI m_confirmUI;

    [SerializeField]
    private GameObject m_confirmationPop;

    [SerializeField]
    private Text m_confirmTitle;

    private DKCCloudSaveHelper.CloudConflict m_conflict;
    private CloudProfile m_selectedProfile;

    protected override void Awake()
    {
        base.Awake();

        m_conflict = DKCCloudSaveHelper.Instance.CurrentConflict;

        if(m_conflict == null)
        {
            UnityEngine.Debug.LogError("CloudConflictPopup opened with no active conflict!");
            Close();
            return;
        }

        m_localUI.SetProfile(m_conflict.LocalProfile);
        m_serverUI.SetProfile(m_conflict.ServerProfile);
    }

    public void SelectLocalSave()
    {
        DKCLog.Log("Selected local save");

        // The confirm title is a format string filled with the translated name of the chosen side.
        m_confirmTitle.SetLocalisedTextParams(Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("CLOUD_PROFILE_CONFLICT_DEVICE"));
        OpenConfirm(m_conflict.LocalProfile);
    }

    public void SelectCloudSave()
    {
        DKCLog.Log("Selected cloud save");

        m_confirmTitle.SetLocalisedTextParams(Singleton<MelriLor.Localisation.Localisation>.Instance.Translate("CLOUD_PROFILE_CONFLICT_CLOUD"));
        OpenConfirm(m_conflict.ServerProfile);
    }

    private void OpenConfirm(CloudProfile profile)
    {
        // Stored so ConfirmSelection can pass the same profile the panel displays.
        m_selectedProfile = profile;
        m_confirmUI.SetProfile(profile);
        m_confirmationPop.Show();
    }

    public void CloseConfirm()
    {
        m_selectedProfile = null;
        m_confirmationPop.Hide();
    }

    public void ConfirmSelection()
    {
        m_conflict.OnSelectedCallback(m_selectedProfile);
        Close();
    }

    /// <summary>
    /// Back closes the confirmation panel if it is showing; this override never closes the popup
    /// itself.
    /// </summary>
    public override bool BackPressed()
    {
        if (m_confirmationPop.activeSelf)
        {
            CloseConfirm();
        }
        return true;
    }
}
