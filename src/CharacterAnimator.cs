/*
 * Drives a character's Unity Animator through named parameters. The static constructor hashes the
 * names of two enums once. Awake finds the Animator in the children and records which of the
 * exclusive triggers Walk, Idle and Special its controller declares. The action methods then set
 * or reset triggers and bools, mostly behind a HasParameter scan so that controllers lacking a
 * parameter are skipped. Stun must run before RestoreAfterStun, which replays the clip name that
 * Stun saved.
 */
using UnityEngine;

public sealed class CharacterAnimator : MonoBehaviour
{
    public Animator Animator { get { return m_animator; } }

    /// <summary>
    /// Member names must match the controller's parameter names exactly, since their hashes come
    /// from Enum.GetNames; each member's position is the index GetID uses, so members must keep
    /// their default sequential values.
    /// </summary>
    public enum Parameters
    {
        Death,
        Attack,
        Hurt,
        Walk,
        Idle,
        Special,
        HitFlash,
        Victory,
        Triggered,
        Cooldown
    }

    /// <summary>
    /// SetTrigger resets the other present members of this group before setting the requested one.
    /// </summary>
    private enum ExclusiveParameters
    {
        Walk,
        Idle,
        Special
    }

    private Animator m_animator;

    private static readonly int[] s_exclusiveParameterIds;
    private static readonly int[] s_parameterIds;

    private int[] m_presentParameterIds;
    private int m_presentParameterCount;

    /// <summary>
    /// Filled in Awake, and only the first m_exclusivePresentParameterCount entries are valid; for
    /// example, a controller with Walk and Idle but no Special yields two entries and a count of 2.
    /// </summary>
    private int[] m_exclusivePresentParameterIds;
    private int m_exclusivePresentParameterCount;

    /// <summary>
    /// Set by Stun and read by RestoreAfterStun; it stays null until Stun has run.
    /// </summary>
    private string m_previousAnimClipName;

    static CharacterAnimator()
    {
        InitParameters(out s_parameterIds, typeof(Parameters));
        InitParameters(out s_exclusiveParameterIds, typeof(ExclusiveParameters));
    }

    /// <summary>
    /// Fills result so that result[i] is the hash of the i-th enum name; for example, index 2 of
    /// Parameters (Hurt) holds StringToHash("Hurt").
    /// </summary>
    private static void InitParameters(out int[] result, System.Type namesEnum)
    {
        string[] parameterNames = System.Enum.GetNames(namesEnum);
        result = new int[parameterNames.Length];
        for(int i = 0; i < parameterNames.Length; i++)
        {
            result[i] = Animator.StringToHash(parameterNames[i]);
        }
    }

    private void Awake()
    {
        // Searches the children only while m_animator is still null; if no Animator is found,
        // every HasParameter call below returns false.
        gameObject.GetReferenceInChildren(ref m_animator);
        m_exclusivePresentParameterIds = new int[s_exclusiveParameterIds.Length];
        m_exclusivePresentParameterCount = 0;
        for(int i = 0; i < s_exclusiveParameterIds.Length; i++)
        {
            int parameterId = s_exclusiveParameterIds[i];

            if(HasParameter(parameterId))
            {
                m_exclusivePresentParameterIds[m_exclusivePresentParameterCount++] = parameterId;
            }
        }
    }

    /// <summary>
    /// Scans the controller's parameters linearly on every call with no caching, and a null
    /// animator counts as having none.
    /// </summary>
    public static bool HasParameter(Animator animator, int nameHash)
    {
        if(animator == null)
        {
            return false;
        }

        bool foundParameter = false;
        for(int i =0; i < animator.parameterCount; i++)
        {
            if(animator.GetParameter(i).nameHash == nameHash)
            {
                foundParameter = true;
                break;
            }
        }

        return foundParameter;
    }

    public bool HasParameter(int nameHash)
    {
        return HasParameter(m_animator, nameHash);
    }

    public void Stun()
    {
        if(m_animator != null)
        {
            // Keeps the name of the first clip on layer 0, and speed 0 freezes the animator in
            // place rather than switching state.
            AnimatorClipInfo[] currentAnimClipInfo = m_animator.GetCurrentAnimatorClipInfo(0);
            m_previousAnimClipName = currentAnimClipInfo[0].clip.name;
            m_animator.speed = 0;
        }
    }

    public void RestoreAfterStun()
    {
        if(m_animator != null)
        {
            // Plays the state named after the saved clip on layer 0 from normalized time 0, so it
            // starts over instead of resuming.
            m_animator.Play(m_previousAnimClipName, 0, 0);
            m_animator.speed = 1;
        }
    }

    #region Parameters

    public void Attack()
    {
        // Clears the Death bool first, as Special, Walk and Idle also do; the Attack trigger
        // itself is set without a HasParameter check.
        Revive();
        m_animator.SetTrigger(GetID(Parameters.Attack));
    }

    /// <summary>
    /// Looks on the parent transform for RaidCharacter and RaidTrap components and resets attack
    /// state through whichever is present with a non-null Character.
    /// </summary>
    public void OnAttackCompleted()
    {
        RaidCharacter monster = transform.parent.GetComponent<RaidCharacter>();
        
        if (monster != null && monster.Character != null)
        {
            monster.Character.ResetAttack();
        }

        RaidTrap trap = transform.parent.GetComponent<RaidTrap>();

        if(trap != null && trap.Character != null)
        {
            trap.Trap.ResetAttack();
        }
    }

    public void Hurt()
    {
        // Hurt and HitFlash are checked separately, so a controller may have either, both or
        // neither.
        if(HasParameter(GetID(Parameters.Hurt)))
        {
            m_animator.SetTrigger(GetID(Parameters.Hurt));
        }

        if(HasParameter(GetID(Parameters.HitFlash)))
        {
            m_animator.SetTrigger(GetID(Parameters.HitFlash));
        }
    }

    public void Special()
    {
        Revive();

        if(HasParameter(GetID(Parameters.Special)))
        {
            SetTrigger(ExclusiveParameters.Special);
        }
    }

    public void Walk()
    {
        Revive();
        SetTrigger(ExclusiveParameters.Walk);
    }

    public void Idle()
    {
        Revive();
        // Recharge clears Cooldown when the controller has Triggered, so returning to idle also
        // undoes an Exhaust.
        Recharge();

        // Victory is reset only when the controller declares Death, so a pending Victory survives
        // on controllers without it.
        if(HasParameter(GetID(Parameters.Death)))
        {
            m_animator.ResetTrigger(GetID(Parameters.Victory));
        } 

        SetTrigger(ExclusiveParameters.Idle);
    }

    public void Victory()
    {
        // Clears any pending Idle and Attack so they do not fire after Victory is set.
        m_animator.ResetTrigger(GetID(ExclusiveParameters.Idle));
        m_animator.ResetTrigger(GetID(Parameters.Attack));

        if(HasParameter(GetID(Parameters.Special)))
        {
            m_animator.ResetTrigger(GetID(Parameters.Special));
        }

        if(HasParameter(GetID(Parameters.Victory)))
        {
            m_animator.SetTrigger(GetID(Parameters.Victory));
        }
    }

    public void Death()
    {
        m_animator.ResetTrigger(GetID(Parameters.Attack));

        if (HasParameter(GetID(Parameters.Special)))
        {
            m_animator.ResetTrigger(GetID(Parameters.Special));
        }

        if (HasParameter(GetID(Parameters.Death)))
        {
            // Death is a bool, not a trigger, so it holds until Revive sets it false.
            m_animator.SetBool(GetID(Parameters.Death), true);
        }
    }

    public void Revive()
    {
        if (HasParameter(GetID(Parameters.Death)))
        {
            m_animator.SetBool(GetID(Parameters.Death), false);
        }
    }

    /// <summary>
    /// Recharge runs first so that Cooldown is false when Triggered fires, and the pending Idle is
    /// reset so it does not compete.
    /// </summary>
    public void Trigger()
    {
        if(HasParameter(GetID(Parameters.Triggered)))
        {
            Recharge();
            m_animator.ResetTrigger(GetID(Parameters.Idle));
            m_animator.SetTrigger(GetID(Parameters.Triggered));
        }
    }

    public void Exhaust()
    {
        if (HasParameter(GetID(Parameters.Triggered)))
        {
            m_animator.ResetTrigger(GetID(Parameters.Idle));
            // Cooldown stays true until Recharge, Trigger or Idle sets it false.
            m_animator.SetBool(GetID(Parameters.Cooldown), true);
        }
    }

    public void Recharge()
    {
        if (HasParameter(GetID(Parameters.Triggered)))
        {
            m_animator.ResetTrigger(GetID(Parameters.Idle));
            m_animator.SetBool(GetID(Parameters.Cooldown), false);
        }
    }

    #endregion //Parameters

    public bool IsCurrentState(string name)
    {
        bool foundAndIsCurrent = false;
        // The name must be declared as an animator parameter and also match the short name of the
        // current layer-0 state; otherwise the result is false.
        int nameHash = Animator.StringToHash(name);

        if (HasParameter(nameHash))
        {
            AnimatorStateInfo currentState = m_animator.GetCurrentAnimatorStateInfo(0);
            foundAndIsCurrent = currentState.shortNameHash == nameHash;
        }

        return foundAndIsCurrent;
    }

    public bool IsComplete(string name)
    {
        bool foundAndIsComplete = false;
        int nameHash = Animator.StringToHash(name);

        if (HasParameter(nameHash))
        {
            AnimatorStateInfo currentState = m_animator.GetCurrentAnimatorStateInfo(0);
            // True when that state is no longer current or has reached normalized time 1; for
            // example, at 0.6 into it the result is false.
            foundAndIsComplete = currentState.shortNameHash != nameHash 
                || currentState.normalizedTime >= 1f;
        }

        return foundAndIsComplete;
    }

    private static int GetID(Parameters parameter)
    {
        // Casting the enum to int indexes the array built in the static constructor; for example,
        // Parameters.Cooldown maps to index 9.
        int id = s_parameterIds[(int)parameter];
        return id;
    }

    private static int GetID(ExclusiveParameters parameter)
    {
        int id = s_exclusiveParameterIds[(int)parameter];
        return id;
    }


    /// <summary>
    /// Other present exclusive triggers are reset only if the controller has the requested one, so
    /// Walk on a controller without Walk leaves any pending Idle or Special untouched.
    /// </summary>
    private void SetTrigger(ExclusiveParameters parameter)
    {
        for(int i = 0; i < m_exclusivePresentParameterCount; i++)
        {
            if(m_exclusivePresentParameterIds[i] != GetID(parameter)
                && HasParameter(GetID(parameter)))
            {
                m_animator.ResetTrigger(m_exclusivePresentParameterIds[i]);
            }
        }

        if (HasParameter(GetID(parameter)))
        {
            m_animator.SetTrigger(GetID(parameter));
        }
    }
}
