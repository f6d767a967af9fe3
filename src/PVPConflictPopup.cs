/*
 * Two-button popup that records in ContinueConfirmed whether the player chose to continue, then
 * closes.
 */
using UnityEngine;

public class PVPConflictPopup : Popup
{
    public bool ContinueConfirmed { set; get; }

    public PVPConflictPopup()
    {
    }

    public void ContinueClicked()
    {
        ContinueConfirmed = true;
        Close();
    }

    public void BackClicked()
    {
        ContinueConfirmed = false;
        Close();
    }
}
