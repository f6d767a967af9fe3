/*
 * Pause popup for a PVP battle: it plays an open sound when enabled, Resume just closes it, and
 * Forfeit closes it and then forfeits the current raid.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVPBattlePausePopup : Popup 
{
    public PVPBattlePausePopup()
    {
    }

    void OnEnable()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    public void ForfeitClicked()
    {
        Close();
        ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager.Forfeit();
    }

    public void ResumeClicked()
    {
        Close();
    }
}
