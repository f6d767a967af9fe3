/*
 * Adds a chest-fall sound on tap, chosen from the present's reward definition, on top of the tap
 * handling in CourierPresent.
 */
using UnityEngine;

public class BasicCourierPresent : CourierPresent
{
    #region Present Interface
    public override void PresentTapped()
    {
        base.PresentTapped();
        
        RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(m_definition.RewardID);
        // Soft currency is checked first, and a reward with neither minimum above zero plays no
        // sound.
        if (reward.SoftCurrencyMinutesMin > 0)
        {
            m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_Soft);
        }
        else if (reward.PremiumCurrencyMin > 0)
        {
            m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_Premium);
        }
    }
    #endregion
}
