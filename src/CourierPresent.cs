/*
 * Extends the patrolling courier with a box it carries. A tap, taken only while no popup or
 * section is open, makes the courier escape at the tapped speed and leaves the box contents in the
 * environment's box container. The box then goes from Idle to Dropping to Bursting to Finished.
 * Once BoxDropGiveReward sets a flag, UpdateTime calls GiveReward while the box is Dropping;
 * GiveReward credits random currency amounts, fires burst triggers and switches to Bursting.
 * UpdateTime returns the contents to the courier when the burst animator idles.
 */
using System;
using UnityEngine;
using Clicker.Core;
using UnityEngine.UI;

/// <summary>
/// Courier present that carries a box
/// </summary>
public class CourierPresent : BasePresent
{
    #region Box States
    /// <summary>
    /// IsFinished accepts Idle as well as Finished, so a present that escaped without being tapped
    /// can still finish.
    /// </summary>
    public enum BoxState
    {
        Idle,//Are being held by the bird
        Dropping,//Are being dropped by the bird
        Bursting,//Playing the burst animation on landing
        Finished//They've completed the burst animation
    }
    #endregion

    #region Properties

    [SerializeField]
    protected AudioProducer m_boxSoundController;
    [SerializeField]
    protected Animator m_boxAnimator;
    [SerializeField]
    protected Transform m_contents;
    [SerializeField]
    protected Transform m_courierBoxContents;
    [SerializeField]
    protected Transform m_courierBoxContainer;
    [SerializeField]
    protected SpriteRenderer[] m_courierBoxSprites;

    [SerializeField]
    protected Animator m_burstAnimation;

    [SerializeField]
    protected Text m_softCurrencyText = null;
    [SerializeField]
    protected Text m_premiumCurrencyText = null;
    [SerializeField]
    protected Text m_prestigeCurrencyText = null;
    [SerializeField]
    protected Text m_raidKeyCurrencyText = null;

    [SerializeField]
    protected float m_boxDropTime = 0.8f;
    protected BoxState m_boxState = BoxState.Idle;
    #endregion

    #region Internal Variables
    /// <summary>
    /// Set by BoxDropGiveReward and cleared by ResetPresent; while it is set and the box is
    /// Dropping, UpdateTime calls GiveReward.
    /// </summary>
    private bool m_boxDropGiveReward;
    #endregion

    #region Abstract Implementation
    /// <summary>
    /// Example: a courier that escaped untapped is Gone with an Idle box and is finished, while one
    /// that is Gone with its box still Bursting is not finished until the burst animation idles.
    /// </summary>
    public override bool IsFinished {
        get {
            if(!base.IsFinished)
            {
                return false;
            }
            return m_boxState == BoxState.Finished || m_boxState == BoxState.Idle;
        }
    }

    public BoxState CurrentBoxState { get { return m_boxState; } }
    #endregion

    #region Present Interface
    public override void Initialize(PresentDefinition definition)
    {
        base.Initialize(definition);
    }

    /// <summary>
    /// The box state, the drop flag and the box sounds are reset after the base reset, which stops
    /// only the courier's own sounds.
    /// </summary>
    public override void ResetPresent(double lifeSpan, int environmentIndex, bool startOnLeft, bool forceMove)
    {
        base.ResetPresent(lifeSpan, environmentIndex, startOnLeft, forceMove);
        SetBoxState(BoxState.Idle);
        m_boxDropGiveReward = false;
        m_boxSoundController.StopAllSounds();
    }

    public override void UpdateTime(double deltaTime)
    {
        base.UpdateTime(deltaTime);

        switch (m_boxState)
        {
            case BoxState.Dropping:
                // GiveReward switches the box to Bursting on every path, so the reward is given
                // once per drop even though the flag stays set.
                if(m_boxDropGiveReward)
                {
                    GiveReward();
                }
                break;
            case BoxState.Bursting:
                // Polls animator layer 0 on each call; the box stays Bursting until the burst
                // animator's current state is DeliveryBoxBurstIdle.
                if (m_burstAnimation.GetCurrentAnimatorStateInfo(0).IsName("DeliveryBoxBurstIdle"))
                {
                    // Puts the contents back under the courier's box container, undoing the
                    // reparenting done on tap, with zero local position and unit scale.
                    m_courierBoxContents.SetParent(m_courierBoxContainer);
                    m_courierBoxContents.localPosition = Vector3.zero;
                    m_courierBoxContents.localScale = Vector3.one;

                    SetBoxState(BoxState.Finished);
                }
                break;
            default:
                break;
        }
    }

    public override void PresentTapped()
    {
        // Taps only count in the dungeon, while no popup or section is shown
        if(ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType != PopupType.None)
        {
            return;
        }

        // base.PresentTapped sets the tapped flag before StartEscaping runs, so StateChanged picks
        // the tapped escape speed.
        base.PresentTapped();
        StartEscaping();
        // Reparenting detaches the box contents from the courier's transform, so they no longer
        // follow the escaping courier.
        m_courierBoxContents.SetParent(EnvironmentManager.EnvironmentPresent.PresentBoxContainer);
        m_animator.SetBool("Scared", true);
        m_boxAnimator.SetBool("Tapped", true);
        SetBoxState(BoxState.Dropping);
    }

    /// <summary>
    /// Clears the courier and box animator flags set during patrol, escape and tap, so a reset
    /// present starts from neutral animations.
    /// </summary>
    public override void OnIsFinished()
    {
        Vector3 originalBoxPosition = m_courierBoxContents.localPosition;

        m_animator.SetBool("Escaping", false);
        m_animator.SetBool("Scared", false);
        m_animator.SetBool("Hover", false);

        m_boxAnimator.SetBool("Tapped", false);
    }

    public override void GiveReward()
    {
        base.GiveReward();

        RewardDefinition reward = ManagerCollection.Get<RewardManager>().FindReward(m_definition.RewardID);
        // A missing reward definition is reported with a stack trace, and the box still moves to
        // Bursting so the present can finish.
        if(reward == null)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("CourierPresent", string.Format("Unknown RewardID: {0}", m_definition.RewardID), new System.Diagnostics.StackTrace(true));
            SetBoxState(BoxState.Bursting);
            return;
        }

        // Give coin reward
        double softCurrencyMinutes = UnityEngine.Random.Range((float)reward.SoftCurrencyMinutesMin, (float)reward.SoftCurrencyMinutesMax);
        // The soft reward is a float number of minutes drawn between min and max, turned into
        // online output. Example: 2 minutes at 50 per second gives 120 × 50 = 6000.
        if(softCurrencyMinutes != 0)
        {
            double addSeconds = softCurrencyMinutes * 60.0;
            double onlinePerSecond = CurrencyGeneratorManager.Instance.CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy);
            double softCurrencyReward = onlinePerSecond * addSeconds;
     
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(softCurrencyReward, EconomyTracking.Context.Courier);
            m_burstAnimation.SetTrigger("Coins");

            if (m_softCurrencyText != null)
            {
                m_softCurrencyText.text = "+ " + softCurrencyReward.CurrencyToString(3);
            }
        }
        
        //Give premium currency reward
        double premiumCurrencyReward = UnityEngine.Random.Range((int)reward.PremiumCurrencyMin, (int)reward.PremiumCurrencyMax + 1);
        // The int overload of Random.Range excludes its upper bound, hence the +1: min 5 and max
        // 10 give a whole number from 5 to 10. The prestige and raid key amounts below work the
        // same way.
        if (premiumCurrencyReward > 0)
        {
            Profile.Instance.GetWallet(Currency.PremiumCurrency).Add(premiumCurrencyReward, EconomyTracking.Context.Courier);
            m_burstAnimation.SetTrigger("Gems");

            if (m_premiumCurrencyText != null)
            {
                m_premiumCurrencyText.text = "+ " + premiumCurrencyReward.CurrencyToString(0);
            }
        }

        //Give prestige currency reward
        double prestigeCurrencyReward = UnityEngine.Random.Range((int)reward.PrestigeCurrencyMin, (int)reward.PrestigeCurrencyMax + 1);
        if (prestigeCurrencyReward > 0)
        {
            Profile.Instance.GetWallet(Currency.PreTranscendCurrency).Add(prestigeCurrencyReward, EconomyTracking.Context.Courier);
            m_burstAnimation.SetTrigger("Chi");

            if (m_prestigeCurrencyText != null)
            {
                m_prestigeCurrencyText.text = "+ " + prestigeCurrencyReward.CurrencyToString(0);
            }
        }

        //Give raid keys currency reward
        double raidKeysCurrencyReward = UnityEngine.Random.Range((int)reward.RaidKeysCurrencyMin, (int)reward.RaidKeysCurrencyMax + 1);
        if (raidKeysCurrencyReward > 0)
        {
            Profile.Instance.GetWallet(Currency.RaidKeyCurrency).Add(raidKeysCurrencyReward, EconomyTracking.Context.Courier);
            m_burstAnimation.SetTrigger("Gems");

            if (m_raidKeyCurrencyText != null)
            {
                m_raidKeyCurrencyText.text = "+ " + raidKeysCurrencyReward.CurrencyToString(0);
            }
        }

        SetBoxState(BoxState.Bursting);
    }

    /// <summary>
    /// Beyond the base hiding, also disables the crate sprites and every renderer under the burst
    /// animation, inactive ones included, and mutes the box sounds.
    /// </summary>
    public override void HidePresent()
    {
        base.HidePresent();
        HideCrate();

        Renderer[] renderers = m_burstAnimation.gameObject.GetComponentsInChildren<Renderer>(true);
        for(int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].enabled = false;
        }
        m_boxSoundController.Mute();
    }

    public override void ShowPresent()
    {
        base.ShowPresent();
        // ShowCrate keeps the crate hidden once a reward has been given, so showing the present
        // again after a burst does not bring the box back.
        ShowCrate();

        Renderer[] renderers = m_burstAnimation.gameObject.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].enabled = true;
        }
        m_boxSoundController.UnMute();
    }

    #endregion
    #region Box Interface
    /// <summary>
    /// Hides the box sprite stuff, but leaves the animator animator child untouched
    /// </summary>
    public void HideCrate()
    {
        for (int i = 0; i < m_courierBoxSprites.Length; ++i)
        {
            m_courierBoxSprites[i].enabled = false;
        }
    }

    /// <summary>
    /// Shows the crate if it hasn't been given a reward
    /// </summary>
    public void ShowCrate()
    {
        if (!RewardGiven)
        {
            for (int i = 0; i < m_courierBoxSprites.Length; ++i)
            {
                m_courierBoxSprites[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// Sets the current state of the box
    /// </summary>
    public void SetBoxState(BoxState state)
    {
        m_boxState = state;
    }
    #endregion


    public void PlayWingFlap()
    {
        m_soundController.PlaySound(SFXAudioKey.Presents_Courier_IdleFlap);
    }

    protected override void FlipSprite()
    {
        base.FlipSprite();

        // Flip the burst animation, need to do it this way since the sprite doesn't live directly as a child of the courier
        m_burstAnimation.transform.localScale = transform.localScale;
    }

    /// <summary>
    /// Only sets the flag; the reward is given on the next UpdateTime call while the box is
    /// Dropping.
    /// </summary>
    public void BoxDropGiveReward()
    {
        m_boxDropGiveReward = true;
    }

    /// <summary>
    /// Hides only the crate sprites; the burst animation renderers stay on.
    /// </summary>
    public void BoxDropAnimFinished()
    {
        HideCrate();
    }
}
