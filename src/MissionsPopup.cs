/*
 * Popup with a daily-login tab and a missions tab. Awake picks the starting tab from the two
 * areas' badge states, and Close queues a profile save before closing.
 */
using System;
using UnityEngine;
using MelriLor.Core;

public class MissionsPopup : Popup
{
	public enum TabType
	{
		DailyLogin,
		Missions
	}

	[Serializable]
	public class Tab
	{
		public TabType Type;
		public GameObject InactiveButton;
		public GameObject ActiveButton;
		public GameObject TabContent;
		public GameObject PaperContent;
	}

    [SerializeField]
	private BasicTopBar m_basicTopBar;
	[SerializeField]
	private Tab[] m_tabs;

    protected override void Awake()
    {
        base.Awake();

		// Check if we should display Daily Rewards or Missions first.
		var gameAreaManager = ManagerCollection.Get<GameAreaManager>();
		var dailyLoginArea = gameAreaManager.GetArea(GameAreas.DailyLogin);
		var dailyRewardsActive = dailyLoginArea.BadgeType > BadgeTypes.New;
		var missionsArea = gameAreaManager.GetArea(GameAreas.Missions);
		var missionsActive = missionsArea.BadgeType > BadgeTypes.New;
		// Missions opens first when its badge is above New and daily login's is not, or when daily
		// login is unavailable; otherwise the first tab opens.
		if ((!dailyRewardsActive && missionsActive) || dailyLoginArea.IsAvailable == false) {
			ShowTab(1);
		}
		else {
			ShowTab(0);
		}
	}

    public override void OnPopupLoaded()
    {
        base.OnPopupLoaded();
        m_basicTopBar.Initialize(this);
    }

	/// <summary>
	/// tabIndex selects m_tabs by position, not by Type, so the order of m_tabs must match the 0
	/// and 1 used in Awake.
	/// </summary>
	public void ShowTab(int tabIndex) {
		for (int i = 0; i < m_tabs.Length; i++) {
			var tab = m_tabs[i];
			tab.InactiveButton.SetActive(i != tabIndex);
			tab.ActiveButton.SetActive(i == tabIndex);
			tab.TabContent.SetActive(i == tabIndex);
			tab.PaperContent.SetActive(i == tabIndex);
		}
	}

	public void OnCloseClicked() {
		Close();
	}

    public override void Close()
    {
        SingletonInstance<Profile>.Instance.QueueSave(ManagerCollection.Get<AudioManager>());
        base.Close();
    }
}
