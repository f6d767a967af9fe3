/*
 * End-of-raid popup that shows either a success or a failure tab. GetResult builds a Result from a
 * raid Audit. Populate picks the tab and opening animation from Result.PlayerSucceeded and
 * remembers the choice, so OkayButtonPressed can fire the matching closing animation before
 * closing. The back button only closes once the animator has reported an animation complete.
 */
using MelriLor.Localisation;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class RaidSummaryScreen : Popup, IRaidResultScreen<RaidSummaryScreen.Result>, IAnimationStateCompleteListener
{
    public struct Result : IRaidResult
    {
        public bool PlayerWasAttacker;
        public int Alive;
        public int Dead;
        public int RoomsConquered;
        public int RoomsUnConquered;
        public int RaidEnvironmentIndex;
        public int Score;
        public double CurrencyLost;
        public Chest _Chest;

        public Chest Chest
        {
            get
            {
                return _Chest;
            }
        }

        public bool PlayerSucceeded()
        {
            // The winner depends on the side. As attacker, the player wins if any raider is alive
            // (Alive 2 gives true); as defender, only if every raider died (Alive 0 gives true).
            bool playersVictory = PlayerWasAttacker ?
                                      Alive > 0 :
                                      Alive == 0;
            return playersVictory;
        }
    }

    public static Result GetResult(Audit raid)
    {
        // RoomsUnConquered is the unlocked room count minus the room index reached, e.g. 5 - 3 =
        // 2. Score and _Chest aren't set here and keep their default values.
        return new Result
        {
            RaidEnvironmentIndex = raid.Environment.Index,
            PlayerWasAttacker = raid.PlayerIsAttacker,
            Alive = raid.RaidingParty.AliveRaiders.Count,
            Dead = raid.RaidingParty.DeadRaiders.Count,
            RoomsConquered = raid.RoomIndexReached,
            RoomsUnConquered = raid.Environment.RoomsUnlockedCount() - raid.RoomIndexReached,
            CurrencyLost = raid.CurrencyLost
        };
    }

    [SerializeField]
    private RaidSummaryTab m_success;
    [SerializeField]
    private RaidSummaryTab m_failure;

    [SerializeField]
    private Animator m_animator;

    #region Internal

    private bool m_isSuccess;

    private bool m_animationCompleted;

    /// <summary>
    /// The hashes are computed once per instance, so the SetTrigger calls don't hash the state
    /// names each time.
    /// </summary>
    private int m_victoryOpenHash = Animator.StringToHash("Victory");

    private int m_victoryClosedHash = Animator.StringToHash("VictoryClose");

    private int m_ransackedOpenHash = Animator.StringToHash("Ransacked");

    private int m_ransackedClosedHash = Animator.StringToHash("RansackedClose");

    #endregion  Internal - Non-Serialized Members

    #region IRaidResultScreen

    public void Populate(Result result, Chest chest)
    {
        bool isSuccess = result.PlayerSucceeded();

        m_failure.gameObject.SetActive(isSuccess == false);
        m_success.gameObject.SetActive(isSuccess);

        if (isSuccess)
        {
            m_success.Populate(result, chest);
            m_animator.SetTrigger(m_victoryOpenHash);
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidAIVictory);
            // Read by OkayButtonPressed to pick the closing trigger that matches this opening one.
            m_isSuccess = true;
        }
        else
        {
            m_failure.Populate(result, chest);
            m_animator.SetTrigger(m_ransackedOpenHash);
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidAIDefeat);
            m_isSuccess = false;
        }
    }

    #endregion

    #region Popup

    public void OkayButtonPressed()
    {
        if (m_isSuccess)
        {
            m_animator.SetTrigger(m_victoryClosedHash);
        }
        else
        {
            m_animator.SetTrigger(m_ransackedClosedHash);
        }
        Close();
    }

    public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        m_animationCompleted = true;
    }

    #region Popup Overrides

    public override bool BackPressed()
    {
        // Back does nothing until an animation completion has been reported, yet the method
        // returns true either way.
        if (m_animationCompleted)
        {
            OkayButtonPressed();
        }
        return true;
    }

    #endregion

    #endregion
}
