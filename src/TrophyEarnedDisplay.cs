/*
 * Plays a trophy animation and a matching sound when a trophy of a listed rarity is earned. The
 * animation is cancelled when a section is entered, a popup is shown, a prestige happens, or the
 * environment changes to one other than the trophy's. Initialise activates the object, subscribes
 * the handlers and builds a table of animator trigger hashes indexed by rarity value. Shutdown
 * removes the same handlers.
 */
using Clicker.Core;
using UnityEngine;

public class TrophyEarnedDisplay : MonoBehaviour, IInitialised, IAnimationStateCompleteListener
{
    [SerializeField]
    private OnDemandAnimator m_trophiesAnimator = null;

    private const int INVALID_INDEX = -1;

    private int[] m_trophyAnimationIds;
    private int m_cancelId;
    /// <summary>
    /// Environment whose trophy is on show, or -1 when none. A change to that same environment
    /// keeps the animation running.
    /// </summary>
    private int m_displayingForEnvironmentIndex = INVALID_INDEX;

    public void Initialise()
    {
        gameObject.SetActive(true);

        ManagerCollection.Get<TrophyManager>().OnTrophyEarned += HandleTrophyEarned;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionEntered += OnSectionEntered;
        ManagerCollection.Get<SceneTransitionManager>().OnPopupShown += OnSectionEntered;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass += OnPrestige;
        EnvironmentManager.Instance.OnEnvironmentIndexChanged += OnEnvironmentChanged;

        // Each index equals the rarity's integer value. Slot 0 holds 0, so None never fires a
        // trigger. The hashes come from the enum names, so the animator triggers must use those
        // exact names.
        m_trophyAnimationIds = new int[] { 0,    //None
                                           Animator.StringToHash(CurrencyGeneratorRarity.Silver.ToString()),
                                           Animator.StringToHash(CurrencyGeneratorRarity.Gold.ToString()),
                                           Animator.StringToHash(CurrencyGeneratorRarity.Platinum.ToString())
                                         };
        m_cancelId = Animator.StringToHash("Cancel");
    }

    public void Shutdown()
    {
        ManagerCollection.Get<TrophyManager>().OnTrophyEarned -= HandleTrophyEarned;
        ManagerCollection.Get<SceneTransitionManager>().OnSectionEntered -= OnSectionEntered;
        ManagerCollection.Get<SceneTransitionManager>().OnPopupShown -= OnSectionEntered;
        ManagerCollection.Get<PrestigeManager>().OnPrestigeVisualPass -= OnPrestige;
        EnvironmentManager.Instance.OnEnvironmentIndexChanged -= OnEnvironmentChanged;
    }

    private void HandleTrophyEarned(CurrencyGeneratorGroup currencyGeneratorGroup, CurrencyGeneratorRarity rarity, CurrencyGeneratorRarity lowestRarity)
    {
        // Trophies whose rarity is below the lowest rarity passed in are skipped.
        if (rarity < lowestRarity)
        {
            return;
        }

        int animationRarityIndex = (int)rarity;

        // Rarities beyond the table, or mapped to 0, play nothing and leave the tracked
        // environment unchanged.
        if (m_trophyAnimationIds.Length > animationRarityIndex && m_trophyAnimationIds[animationRarityIndex] != 0)
        {
            // Clears queued triggers first, so an earlier trophy or cancel does not fire after
            // this one.
            ResetTriggers();
            m_trophiesAnimator.SetTrigger(m_trophyAnimationIds[animationRarityIndex]);
            // Sound keys are chosen by offset from Trophies_Silver: rarity 1 gives
            // Trophies_Silver, rarity 2 the next key, and rarity 3 the key after that.
            int trophySound = (int)SFXAudioKey.Trophies_Silver + animationRarityIndex - 1;
            ManagerCollection.Get<SoundManager>().PlaySoundType((SFXAudioKey)trophySound);
            m_displayingForEnvironmentIndex = currencyGeneratorGroup.Index;
        }
    }

    void OnSectionEntered(PopupType section)
    {
        CancelAndDisableDisplay();
    }

    void OnEnvironmentChanged()
    {
        int currentEnvironment = EnvironmentManager.CurrentEnvironmentIndex;

        if (m_displayingForEnvironmentIndex != currentEnvironment)
        {
            CancelAndDisableDisplay();
        }
    }

    void OnPrestige()
    {
        CancelAndDisableDisplay();
    }

    void CancelAndDisableDisplay()
    {
        // The cancel trigger is set only while the animator is enabled. The tracked environment is
        // cleared either way.
        if (m_trophiesAnimator.IsAnimatorEnabled())
        {
            ResetTriggers();
            m_trophiesAnimator.SetTrigger(m_cancelId);
        }

        m_displayingForEnvironmentIndex = INVALID_INDEX;
    }

    private void ResetTriggers()
    {
        // Start at 1 as we don't want to reset the animation with an id of 0.
        for (int i = 1; i < m_trophyAnimationIds.Length; i++)
        {
            m_trophiesAnimator.ResetTrigger(m_trophyAnimationIds[i]);
        }

        m_trophiesAnimator.ResetTrigger(m_cancelId);
    }

    /// <summary>
    /// Empty body; the listener interface requires it.
    /// </summary>
    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
