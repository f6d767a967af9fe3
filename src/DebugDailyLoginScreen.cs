/*
 * Debug tab that shows the daily login state from DailyLoginManager and lets the tester change the
 * next reward index, the database index and the cycle type, reset the client, server or whole
 * login state, claim a reward and refresh data. Populate copies the manager's state into the
 * controls. It runs after most changes, and whenever the manager starts a new calendar while the
 * tab is enabled. The populating flag is true only outside Populate, and the edit and reset
 * handlers return early while it is false. Value changes raised by Populate's own assignments, or
 * arriving before the first Populate, are therefore ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DebugDailyLoginScreen : DebugMenuTab {
	[SerializeField]
	private InputField m_nextRewardInput;
    
    [SerializeField]
    private InputField m_currentDatabaseInput;

	[SerializeField]
	private Text m_nextClaimDateText;

	[SerializeField]
	private Text m_nextClaimTimeText;
	[SerializeField]
	private Text m_remainingTimeText;
    
    [SerializeField]
    private Dropdown m_currentCycleDropdown;

	private DailyLoginManager m_manager;
	private bool populating = false;

	public override void Awake ()
	{
		base.Awake ();

		m_manager = ManagerCollection.Get<DailyLoginManager> ();

        // Options are built in Database.Types order, so a dropdown index is also an index into
        // Types; Populate and ChangeCycleType rely on this.
        var dropdownData = new List<Dropdown.OptionData>();
        for (int i=0; i < m_manager.Database.Types.Count; i++) {
            dropdownData.Add(new Dropdown.OptionData(m_manager.Database.Types[i]));
        }
        m_currentCycleDropdown.options = dropdownData;
	}

	void OnEnable()
	{
		Populate();
		// Subscribed after the first Populate and removed in OnDisable, so each enable adds
		// exactly one handler.
		m_manager.OnNewCalendarStarted += Populate;
	}

	void OnDisable()
	{
		m_manager.OnNewCalendarStarted -= Populate;
	}

	void Update()
	{
		double remainingTime = m_manager.NextRewardRemainingTime;

		if(remainingTime <= 0)
		{
			m_remainingTimeText.text = "-";
		}
		else
		{
			m_remainingTimeText.text = remainingTime.TimeToString(0);
		}
	}

	void Populate()
	{
		populating = false;

		m_nextRewardInput.text = m_manager.NextRewardIndex.ToString();
		m_currentDatabaseInput.text = m_manager.CurrentDefinitionIndex.ToString();
        // IndexOf returns -1 if the current cycle type is not in Types.
        m_currentCycleDropdown.value = m_manager.Database.Types.IndexOf(m_manager.CurrentCycleType);

		m_nextClaimDateText.text = m_manager.NextRewardClaimDateTime.ToLocalTime().ToLongDateString();
		m_nextClaimTimeText.text = m_manager.NextRewardClaimDateTime.ToLocalTime().ToLongTimeString();

		populating = true;
	}
    
    public void ChangeCurrentDatabaseIndex(int index)
    {
        if (!populating) {
            return;
        }

        // The parameter is ignored. The field's text is parsed, and the value the manager returns
        // is written back. int.Parse throws on non-numeric text.
        m_currentDatabaseInput.text = m_manager.DEBUG_SetCurrentDatabaseIndex(int.Parse(m_currentDatabaseInput.text)).ToString();
    }
	
	public void ChangeNextRewardIndexIndex(int index)
	{
		if(!populating)
		{
			return;
		}

		m_nextRewardInput.text = m_manager.DEBUG_SetNextRewardIndex(int.Parse(m_nextRewardInput.text)).ToString();
	}
    
    public void ChangeCycleType(int index) {
        if (!populating) {
            return;
        }

        // Reads the dropdown's value rather than the parameter, then rebuilds the controls.
        m_manager.DEBUG_SetCycleType(m_manager.Database.Types[m_currentCycleDropdown.value]);
        Populate();
    }

	public void ResetClientDailyLogin()
	{
		if(!populating)
		{
			return;
		}

		m_manager.DEBUG_ResetClientTime();
		Populate();
	}

	public void ResetServerDailyLogin()
	{
		if(!populating)
		{
			return;
		}

		// Runs on the manager and does not repopulate this tab afterwards.
		m_manager.StartCoroutine(m_manager.DEBUG_ResetServerTime());
	}

	public void ResetDailyLogin()
	{
		if(!populating)
		{
			return;
		}
		StartCoroutine(ResetDailyLoginCoroutine());
	}

	public IEnumerator ResetDailyLoginCoroutine()
	{
		// The reset runs on the manager while this coroutine waits for it, so Populate shows the
		// state after the reset finishes.
		yield return m_manager.StartCoroutine(m_manager.DEBUG_ResetDailyLogin());
		Populate();
	}

	public void ClaimReward()
	{
        // When a reward is due, the claim starts and the debug menu closes. Otherwise the claim
        // still starts and the tab repopulates at once, without waiting for it.
        if (m_manager.NextRewardRemainingTime <= 0) 
        {
            m_manager.StartCoroutine(m_manager.ClaimReward());
            ManagerCollection.Get<SceneTransitionManager>().CloseDebugMenu();
        } 
        else 
        {
            m_manager.StartCoroutine(m_manager.ClaimReward());
            Populate();
        }
    }

	public void RefreshData()
	{
		if(!populating)
		{
			return;
		}
		StartCoroutine(RefreshDataCoroutine());
	}

	public IEnumerator RefreshDataCoroutine()
	{
		yield return m_manager.StartCoroutine(m_manager.RefreshData(false));
		Populate();
	}


	//Profile

	#region IProfileDelegate implementation


	public override void SaveProfile ()
	{

	}

	/// <summary>
	/// Nothing is stored for this tab, so both profile hooks are empty.
	/// </summary>
	public override void LoadProfile ()
	{

	}

	#endregion
}
