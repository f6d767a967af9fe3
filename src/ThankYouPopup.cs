/// <summary>
/// Thanks the player once restored purchases have been handed back.
/// </summary>
public class ThankYouPopup : Popup
{
    public void Initialise()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }
}
