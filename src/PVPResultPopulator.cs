/*
 * Two UI classes for PvP defense results. PVPResultPopulator fills one result row: it splits the
 * result into local and remote player results, picks the first description range whose inclusive
 * MinKeys..MaxKeys contains the local score, and fills both player panels, each given the other
 * side's score. DefenseResultsPopup shows the stored player name and sums the local scores of all
 * unread results into a gem count for the collect button. On collect it claims each result's inbox
 * message, marks the results read and closes.
 */
using System.Collections.Generic;
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;

public class PVPResultPopulator : MonoBehaviour
{
	[SerializeField] private PVPResultPlayerPopulator m_localPlayer;
	[SerializeField] private PVPResultPlayerPopulator m_remotePlayer;
	[SerializeField] private Text m_locationText;
	[SerializeField] private Text m_descriptionText;
	/// <summary>
	/// The ranges are checked in order and the first match wins. For example, ranges 0..0 and 1..3
	/// with score 2 pick the second. If no range matches, the description text and colour keep
	/// their previous values.
	/// </summary>
	[SerializeField] private ResultDescriptionDefinition[] m_descriptions;

	[System.Serializable]
	struct ResultDescriptionDefinition
	{
		public int MinKeys;
		public int MaxKeys;
		public string LocKey;
		public Color TextColor;
	}

    public void Populate( PvPDefenseResult result )
    {
        PVPResultPlayerPopulator.Result local, remote;
        result.GetPlayerResults( out local, out remote );
        m_locationText.SetLocalisedText( "PVP_DEFENSE_RESULTS_YOU" );
		
        for (int i = 0; i < m_descriptions.Length; ++i )
        {
            ResultDescriptionDefinition resultDescDef = m_descriptions[i];
            bool bInRange = ( ( resultDescDef.MinKeys <= local.Score ) && ( resultDescDef.MaxKeys >= local.Score ) );
            if (bInRange)
            {
                m_descriptionText.color = resultDescDef.TextColor;
                m_descriptionText.SetLocalisedText ( resultDescDef.LocKey );
                break;
            }
        }

        m_localPlayer.Populate( local, remote.Score );
        m_remotePlayer.Populate( remote, local.Score );
    }
}

public class DefenseResultsPopup : Popup
{
	[SerializeField] private DefenseResultsListPopulator	m_populator;
	[SerializeField] private Text m_nameText;
	[SerializeField] private GameObject	m_collectButton;

	void OnEnable()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	void Start()
	{
		// The name comes from key-value storage; a missing key gives an empty string.
		string nameValue = (string) MelriLor.Core.Storage.KeyValueStorage.GetValue("dojo.pvp.name",string.Empty);
		m_nameText.text = nameValue;
		int gemCount = 0;
		List<PvPDefenseResult> results = ManagerCollection.Get<LeaderboardEventManager>().UnreadDefenseResults;
		for (int i = 0; i < results.Count; i++)
		{
			PVPResultPlayerPopulator.Result local;
			PVPResultPlayerPopulator.Result remote;
			results[i].GetPlayerResults(out local,out remote);
			gemCount += local.Score;
		}
		
		// Inactive children are included, so texts on hidden objects are updated as well.
		bool includeInactive = true;
		LocaliseText[] texts = m_collectButton.GetComponentsInChildren<LocaliseText>(includeInactive);
		
		// For example, results scoring 2 and 3 give 5. With gems to collect, each text is
		// re-localised with gemCount as its parameter; with none, each text switches to the
		// CONTINUE key.
		if( gemCount > 0 ) {
			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].Parameters = new object[]{gemCount};
				texts[i].OnLocalise();
			}
		}
		else {
			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].SetKey("CONTINUE");
			}
		}
	}

	public void CollectClicked()
	{
		List<PvPDefenseResult> results = ManagerCollection.Get<LeaderboardEventManager>().UnreadDefenseResults;
		
		for (int i = 0; i < results.Count; i++)
		{
			PvPDefenseResult result = results[i];
			// Messages are claimed through InboxManager one by one, then all unread results are
			// marked read in a single call.
			ManagerCollection.Get<InboxManager>().ClaimMessage(result.Message);
		}
		ManagerCollection.Get<LeaderboardEventManager>().MarkDefenseResultsAsRead();
		Close();
	}
}
