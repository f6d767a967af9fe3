/*
 * Shows a character panel with localised text. Show clears every trigger, turns the object on and
 * plays the intro. NewText swaps in translated text and fires its trigger. Hide plays the outro.
 * The first animation state that finishes while isOpen is true clears the flag and the triggers,
 * then turns the object off.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Localisation;
using MelriLor.UI;


public class FactionSelectTutorial : MonoBehaviour, IAnimationStateCompleteListener
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private SmartText m_textField;
    public bool isOpen = false;

    [ContextMenu("Show")]
    public void Show()
    {
        // Clears leftover triggers before the object is turned on, so an old outro or text trigger
        // does not fire during the new intro.
        m_animator.ResetTrigger("IntroCharacter");
        m_animator.ResetTrigger("IntroNoCharacter");
        m_animator.ResetTrigger("IntroFullCharacter");
        m_animator.ResetTrigger("OutroCharacter");
        m_animator.ResetTrigger("OutroNoCharacter");
        m_animator.ResetTrigger("OuttroFullCharacter");
        m_animator.ResetTrigger("NewText");
        gameObject.SetActive(true);
        m_animator.SetTrigger("IntroCharacter");
        isOpen = true;
    }

    [ContextMenu("Hide")]
    public void Hide()
    {
        m_animator.SetTrigger("OutroCharacter");
    }

    public void NewText(string locCode)
    {
        string s = Singleton<Localisation>.Instance.Translate(locCode);
        m_textField.SetText(s);

        m_animator.SetTrigger("NewText");
    }

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Runs only once per Show, because isOpen is set to false here. The triggers are cleared
        // before the object is turned off, so none are still pending the next time Show turns it
        // on.
        if (isOpen)
        {
            isOpen = false;
            m_animator.ResetTrigger("IntroCharacter");
            m_animator.ResetTrigger("IntroNoCharacter");
            m_animator.ResetTrigger("IntroFullCharacter");
            m_animator.ResetTrigger("OutroCharacter");
            m_animator.ResetTrigger("OutroNoCharacter");
            m_animator.ResetTrigger("OuttroFullCharacter");
            m_animator.ResetTrigger("NewText");
            gameObject.SetActive(false);
        }
    }
}
