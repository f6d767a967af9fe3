/*
 * Wraps an Animator so it stays off until something drives it. Every SetTrigger and SetBool
 * enables it first, while ResetTrigger leaves its enabled state untouched. With m_disableOnAwake
 * set, Awake switches it off at start.
 */
using UnityEngine;

public class OnDemandAnimator : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;

    [SerializeField]
    private bool m_disableOnAwake = true;

    public bool IsAnimatorEnabled()
    {
        return m_animator.enabled;
    }

    private void Awake()
    {
        if(m_disableOnAwake)
        {
            DisableAnimator();
        }
    }

    /// <summary>
    /// It can be called again at any time to stop the animator until the next set call turns it
    /// back on.
    /// </summary>
    public void DisableAnimator()
    {
        m_animator.enabled = false;
    }

    public void SetTrigger(int id)
    {
        m_animator.enabled = true;
        m_animator.SetTrigger(id);
    }

    public void SetTrigger(string name)
    {
        m_animator.enabled = true;
        m_animator.SetTrigger(name);
    }

    public void SetBool(int id, bool enable)
    {
        m_animator.enabled = true;
        m_animator.SetBool(id, enable);
    }

    public void SetBool(string name, bool enable)
    {
        m_animator.enabled = true;
        m_animator.SetBool(name, enable);
    }

    public void ResetTrigger(int id)
    {
        m_animator.ResetTrigger(id);
    }

    public void ResetTrigger(string name)
    {
        m_animator.ResetTrigger(name);
    }
}
