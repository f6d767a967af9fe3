/*
 * Shows an animated "faction joined" screen and holds back the caller's action until the screen
 * closes. Show looks up the chosen faction's sprites, glow colour and localised name in the
 * serialized template list, stores the callback and fires the animator's start trigger. While the
 * screen is open, each animation state that finishes fires the spin trigger. Close runs the stored
 * callback first, then closes the faction select popup and tells the mission tracker, so a
 * callback that records the faction has run before those two steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FactionJoinedPopup : MonoBehaviour, IAnimationStateCompleteListener
{
    [SerializeField] private Animator m_animator;

    [SerializeField] private Image factionImage;
    [SerializeField] private Image factionMask;
    [SerializeField] private Image factionGlow;
    [SerializeField] private Image glow;
    [SerializeField] private Text factionText;

    private bool isOpen = false;

    [System.Serializable]
    private class FactionsTemplate
    {
        [SerializeField] private Faction faction;
        [SerializeField] private Sprite sprite;
        [SerializeField] private Sprite factionMask;
        [SerializeField] private Sprite factionGlow;
        [SerializeField] private Color color;
        public string factionCode = string.Empty;

        public Sprite GetImage(Faction faction)
        {
            if (faction == this.faction)
            {
                return sprite;
            }
            return null;
        }
        public Sprite GetMask(Faction faction)
        {
            if (faction == this.faction)
            {
                return factionMask;
            }
            return null;
        }
        public Sprite GetGlow(Faction faction)
        {
            if (faction == this.faction)
            {
                return factionGlow;
            }
            return null;
        }
        public Color GetGlowColor(Faction faction)
        {
            if (faction == this.faction)
            {
                return color;
            }
            return new Color();
        }
    }

    [SerializeField] private List<FactionsTemplate> factionsTemplate = new List<FactionsTemplate>();

    private System.Action callback;
    /// <summary>
    /// Uses the first template whose GetImage gives a non-null sprite, meaning its faction matches
    /// and it has a sprite. If no template matches, the images and text stay as they were.
    /// </summary>
    private void SetFactionImage(Faction faction)
    {
        foreach (FactionsTemplate item in factionsTemplate)
        {
            if (item.GetImage(faction) != null)
            {
                factionImage.SetImage(item.GetImage(faction));
                factionMask.SetImage(item.GetMask(faction));
                factionGlow.SetImage(item.GetGlow(faction));
                glow.SetColor(item.GetGlowColor(faction));
                // Reads back the RGB now in glow.color and writes it again with alpha 0, so the
                // glow keeps the template's hue but is fully transparent.
                glow.SetColor(new Color(glow.color.r, glow.color.g, glow.color.b, 0f));
                factionText.text = MelriLor.Core.Singleton<MelriLor.Localisation.Localisation>.Instance.Translate(item.factionCode);
                break;
            }
        }
    }

    public void Show(System.Action callback, Faction faction)
    {
        gameObject.SetActive(true);
        SetFactionImage(faction);
        this.callback = callback;
        // Both triggers are cleared before the object is turned on, so a trigger left over from an
        // earlier showing does not fire as soon as it is active again.
        m_animator.ResetTrigger("isStart");
        m_animator.ResetTrigger("isSpin");
        m_animator.gameObject.SetActive(true);
        m_animator.SetTrigger("isStart");
        isOpen = true;
    }

    public void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Every finished state fires isSpin again while the screen is open. After Close sets
        // isOpen to false, finished states no longer do anything.
        if(isOpen)
            m_animator.SetTrigger("isSpin");
    }

    [SerializeField] private float delayedClose = 5f;
    private IEnumerator DelayedClose()
    {
        yield return new WaitForSeconds(delayedClose);
        Close();
    }

    public void Close()
    {
        isOpen = false;
        StopAllCoroutines();
        // The callback runs before the popup is closed and before the mission tracker is told, so
        // any faction it sets is already in place for those steps.
        if (callback != null)
            callback();
        m_animator.ResetTrigger("isStart");
        m_animator.ResetTrigger("isSpin");
        ManagerCollection.Get<SceneTransitionManager>().ClosePopupOrSection(PopupType.FactionSelect);
        ManagerCollection.Get<MissionManager>().Tracker.PlayerJoinedFaction();
        gameObject.SetActive(false);
    }
}
