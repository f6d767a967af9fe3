/*
 * Scene object for a spell effect that attaches to an ISpellLocation, follows it onto its floor
 * every frame and listens to its Hurt event. Begin must be called first: it stores the target,
 * registers with the raid manager and subscribes. Update parents and positions the object, starts
 * the effect on the first frame a floor exists, and kills it when none does. Kill stops the effect
 * and destroys the object at once, after its animation ends, or after a two second timeout,
 * whichever applies first. DestroyEffect undoes the registration and the subscription.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class SpellVisual : MonoBehaviour
{
    #region Public Methods
    public int        EnvironmentIndex      { get { return m_environmentIndex; } }
    public ISpellLocation Target            { get { return m_target; } }

    public void Begin(ISpellLocation target, bool ui, string text)
    {
        m_target                                       =  target;
        m_ui                                           =  ui;
        // Read once here; it is not updated if the target later moves.
        m_environmentIndex                             =  m_target.EnvironmentIndex;

        if (m_valueText != null)
        {
            m_valueText.text                           =  text;
        }

        // Adding to framework results in Unity lifecycle methods being executed.
        // Enable/Disable events propagate to MonoBehaviours and Update gets
        // manually invoked each frame.
        EnvironmentManager.EnvironmentRaidManager.AddSpellVisual(this);

        ISpellLocation ssTarget                        =  m_target;
        ssTarget.Hurt                                  += OnDamageReceived;

        // Random offset picked once per Begin: a point in the unit sphere scaled per axis, so a
        // variance of (1, 0, 0) gives a fixed sideways shift between -1 and 1.
        m_offsetVariance                               =  Vector3.Scale(UnityEngine.Random.insideUnitSphere, m_offsetRandomVariance);
        m_started                                      =  false;

        m_killed                                       =  false;
    }

    protected virtual void Update()
    {
        // Once killed, the visual stops following its target and only counts down to a forced
        // destroy, in case the animation never reports its end.
        if (m_killed)
        {
            m_killTimeout                              -= Time.deltaTime;
            if (m_killTimeout <= 0.0f)
            {
                DestroyEffect();
            }

            return;
        }

        // Looked up by room index each frame, so the visual moves when its target changes rooms.
        IFloor floor                                   =  EnvironmentManager.GetFloor(m_target.RoomIndex);

        if (floor != null)
        {
            Transform parent;
            Vector3   position;

            if (m_ui)
            {
                parent                                 =  floor.RoomUIContainer;
                position                               =  Vector3.zero;
            }
            else
            {
                Vector3 start                          =  floor.RaidLocators.StartLocator.localPosition;
                Vector3 end                            =  floor.RaidLocators.EndLocator.localPosition;
                parent                                 =  floor.RaidLocators.transform;
                float percent                          =  m_target.RoomPosition;
                // RoomPosition 0.5 places the visual halfway between the locators; 0 places it at
                // the start locator.
                position                               =  Vector3.Lerp(start, end, percent);
            }

            position                                   += m_offset;
            position                                   += m_offsetVariance;
            // Reparenting every frame keeps the visual under the current floor.
            transform.SetParent(parent);
            transform.localPosition                    =  position;

            if (!m_started)
            {
                m_started                              =  true;
                // StartEffect waits for the first frame with a floor, so a visual killed before
                // then never starts and Kill destroys it straight away.
                StartEffect();
            }
        }
        else
        {
            Kill();
        }
    }

    public void OnSpellAnimationFinished()
    {
        // Trigger destroy events
        DestroyEffect();
    }
    #endregion

    #region Private Methods
    private void DestroyEffect()
    {
        EnvironmentManager.EnvironmentRaidManager.RemoveSpellVisual(this);

        // Unsubscribing stops the target from holding on to, and calling into, a destroyed visual.
        if (m_target != null)
        {
            ISpellLocation ssTarget                    =  m_target;
            ssTarget.Hurt                              -= OnDamageReceived;
        }

        Destroy(gameObject);
    }
    #endregion

    #region Overridable Methods
    protected abstract void StartEffect();
    protected abstract void StopEffect();
    protected virtual void OnDamageReceived(DamageInfo damageInfo) {}
    #endregion

    #region Public Methods
    public void    Kill()
    {
        m_killed                                       =  true;
        m_killTimeout                                  =  2.0f;

        StopEffect();

        // Waiting only helps when the animator is active and a started effect has something to
        // animate out.
        if (isActiveAndEnabled &&
            m_animator.isInitialized &&
            m_started)
        {
            StartCoroutine(WaitForAnimationUpdateCoroutine());
        }
        else
        {
            DestroyEffect();
        }
    }

    private IEnumerator WaitForAnimationUpdateCoroutine()
    {
        // The animator needs one frame to update after StopEffect.
        // Wait for that to happen.
        yield return 0;

        bool          shouldDestroy                    =  false;

        // The next state is where the animator is heading after StopEffect.
        AnimatorStateInfo stateInfo                    =  m_animator.GetNextAnimatorStateInfo(0);
        if (stateInfo.fullPathHash == 0)
        {
            // There is no new state (which means we've probably not finished warp), so use current state info.
            stateInfo                                  =  m_animator.GetCurrentAnimatorStateInfo(0);
        }

        // A looping state never finishes on its own and a finished one needs no wait, so both are
        // destroyed now.
        if (stateInfo.loop ||
            stateInfo.normalizedTime >= 1.0f)
        {
            shouldDestroy                              =  true;
        }
        else
        {
            SpellAnimationComplete animatorComplete    =  m_animator.GetBehaviour<SpellAnimationComplete>();
            // Without a SpellAnimationComplete behaviour nothing would report the end, so the
            // visual is destroyed now; otherwise that behaviour's OnStateExit or the kill timeout
            // destroys it.
            if (animatorComplete == null)
            {
                shouldDestroy                          =  true;
            }
        }

        if (shouldDestroy == true)
        {
            DestroyEffect();
        }
    }
    #endregion

    #region Protected Fields
    protected ISpellLocation m_target;
    protected bool           m_ui;
    #endregion

    #region Inspector Fields
    [SerializeField]
    private Text      m_valueText;
    [SerializeField]
    private Vector3   m_offset;
    [SerializeField]
    private Vector3   m_offsetRandomVariance;
    [SerializeField]
    protected Animator m_animator;
    #endregion

    #region Private Fields
    private bool      m_started;
    private bool      m_killed;
    private float     m_killTimeout;
    private int       m_environmentIndex;
    private Vector3   m_offsetVariance;
    #endregion
}
