using UnityEngine;

/// <summary>
/// Thanks the player once restored purchases have come back; its button closes it.
/// </summary>
public class ThankYouPopup : Popup
{
    public void Initialise()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }
}
