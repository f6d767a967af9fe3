/*
 * Level-up celebration popup. Awake starts the "Celebration" animation and plays the level-up
 * sound, and the popup closes itself when the animator reports that the "CelebrationClose" state
 * has completed.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelUpPopup : Popup, IAnimationStateCompleteListener
{
    public enum FlowState
    {
        Opening,
        TapToContinue,
        Closing
    }

    [SerializeField] Animator m_animator;

    FlowState m_state;

    protected override void Awake()
    {
        base.Awake();

        m_state = FlowState.Opening;

        m_animator.SetBool("Celebration", true);

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidPVPHub_LevelUp);
    }

    public void _ScreenTapped()
    {
        if (m_state == FlowState.TapToContinue)
        {
        }
    }
    /// <summary>
    /// Base handling runs first for every completed state; only CelebrationClose triggers Close
    /// here.
    /// </summary>
    public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnAnimationComplete(animator, stateInfo, layerIndex);
        if (stateInfo.IsName("CelebrationDefault"))
        {
        }
        else if (stateInfo.IsName("CelebrationAppear"))
        {
        }
        else if (stateInfo.IsName("CelebrationClose"))
        {
            Close();
        }
    }
}
