/*
 * On start, activates the leaderboard list populator, whose OnEnable then fills the list.
 */
using UnityEngine;
using MelriLor.PCubed.Services;

public class TopEmployeePopupManager : Popup
{
	[SerializeField] private TopEmployeeListPopulator m_topEmployeeListPopulator = null;

    private void Start()
    {
        m_topEmployeeListPopulator.gameObject.SetActive(true);
    }
}
