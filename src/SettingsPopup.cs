/*
 * Settings popup with tabs. ShowTab activates the buttons and content of one tab index and
 * deactivates the rest. Awake opens index 0. Start claims every reward message when restrictions
 * hide the inbox tab UI. Closing queues the audio manager for saving, and the back button returns
 * from the second tab to the first before falling through to the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

using MelriLor.UI;
using MelriLor.Core;
using MelriLor.Localisation;

public class SettingsPopup : Popup {

  [System.Serializable]
  public class Tab
  {
    /// <summary>
    /// Each serialized tab pairs a type with its inactive button, active button, content and
    /// optional paper content. Selection, however, goes by array position.
    /// </summary>
    public TabType Type;
    public GameObject InactiveButton;
    public GameObject ActiveButton;
    public GameObject TabContent;
    public GameObject PaperContent;
  }

  public enum TabType
  {
    Settings,
    Inbox,
  }

  [SerializeField] private GameObject m_inboxBadge;
  [SerializeField] private Tab[] m_tabs;

  private RestrictionsManager m_restrictionManager;
  private SceneTransitionManager m_sceneManager;

  protected override void Awake()
  {
    base.Awake();

    // Runs before the managers are fetched, so the first tab is shown as soon as the popup wakes.
    ShowTab(0);

    m_sceneManager = SingletonInstance<SceneTransitionManager>.Instance;
    m_restrictionManager = ManagerCollection.Get<RestrictionsManager>();
  }

  private void Start()
  {
    if (!m_restrictionManager.Restrictions.ShowInboxTabUI)
    {
      var inboxManager = ManagerCollection.Get<InboxManager>();
      // Without the inbox tab UI, reward messages are claimed automatically each time this popup
      // starts.
      inboxManager.ClaimAllRewardMessages();
    }
  }

  public void ShowTab(int tabIndex)
  {
    for (int i = 0; i < m_tabs.Length; i++)
    {
      var tab = m_tabs[i];
      tab.InactiveButton.SetActive(i != tabIndex);
      tab.ActiveButton.SetActive(i == tabIndex);
      tab.TabContent.SetActive(i == tabIndex);

      // Paper content is optional, and a null entry is skipped rather than toggled.
      if (tab.PaperContent != null)
      {
        tab.PaperContent.SetActive(i == tabIndex);
      }
    }
  }

  public void OnCloseClicked()
  {
    Close();
  }

  public override void Close()
  {
    var profile = SingletonInstance<Profile>.Instance;
    var audioManager = ManagerCollection.Get<AudioManager>();
    // Queues the audio manager's state for saving through the profile before the popup closes.
    profile.QueueSave(audioManager);

    base.Close();
  }


    public override bool BackPressed()
    {
        // Uses the second tab's active button to detect that tab. Returning true consumes the back
        // press and shows the first tab instead of closing.
        if(m_tabs[1].ActiveButton.activeSelf)
        {
            ShowTab(0);
            return true;
        }
        return base.BackPressed();
    }

}
