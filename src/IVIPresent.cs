/*
 * Courier present whose box records a courier conversion analytic instead of paying currency, then
 * asks PresentManager to open the IVI popup after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IVIPresent : CourierPresent
{
    [SerializeField]
    private float m_showIVIPopupDelay = 0.5f;

    #region Present Interface
    public override void PresentTapped()
    {
        base.PresentTapped();
        m_boxSoundController.PlaySound(SFXAudioKey.Presents_Courier_ChestFall_IVI);
    }

    /// <summary>
    /// Replaces the base reward without calling it, so no wallet is credited; Bursting lets
    /// UpdateTime finish the box.
    /// </summary>
    public override void GiveReward()
    {
        CTAAnalyticGenerator.SendCourierEvent(CTAAnalyticGenerator.CountType.Conversion);
        StartCoroutine(ShowIVIPopup());
        m_rewardGiven = true;
        SetBoxState(BoxState.Bursting);
        m_burstAnimation.SetTrigger("IVI");
    }

    private IEnumerator ShowIVIPopup()
    {
        yield return new WaitForSeconds(m_showIVIPopupDelay);
        ManagerCollection.Get<PresentManager>().IVICourierTapped();
    }
    #endregion
}
