/*
 * A singleton overlay that shows a line of raid details. On raid start it hides its container and,
 * for an Audit, caches that raid's current chest. Status updates write the definition ID plus the
 * chest and reward IDs, with a multiraid tag when more than one raid is running, or the text PVP
 * for PvP raids. Finishing a raid clears the chest and shows the container again.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaidInfo : SingletonInstance<RaidInfo>
{
    #region Members
    [SerializeField]
    private GameObject m_container = null;
    [SerializeField]
    private Text m_text = null;
    private Chest m_chest = null;
    private bool m_showTimeToNextRaid = true;
    #endregion
    
    #region MonoBehaviour Methods
    private void Awake()
    {      
    
    }
    private void OnDestroy()
    {      
        
    }
    #endregion
    
    #region Event Handlers
    private void OnPrestige()
    {
        m_showTimeToNextRaid = true;
    }
    #endregion

    #region Raid State Event Listeners
    public void OnRaidStarted(Raid raid)
    {
        m_showTimeToNextRaid = false;
        m_container.SetActive(false);
        
        Audit audit = (raid) as Audit;

        if (audit != null)
        {
            // Cached here so that status updates can show the chest's IDs.
            m_chest = audit.GetCurrentChest();
        }                
    }
    public void OnRaidFinished(Raid raid)
    {
        m_chest = null;
        m_showTimeToNextRaid = true;
        m_container.SetActive(true);
    }
    public void OnRaidStatusUpdated(Raid raid)
    {
        m_showTimeToNextRaid = false;

        if (raid.IsPvP() == false)
        {
            // The tag is added when RaidingRaidsCount is above one.
            bool multiraid = ManagerCollection.Get<RaidManager>().RaidingRaidsCount() > 1;
            string id, rewardId;

            // Without a cached chest, both IDs fall back to empty strings.
            if(m_chest != null)
            {
                id = m_chest.Definition.ID;
                rewardId = m_chest.Definition.RewardID;
            }
            else
            {
                id = string.Empty;
                rewardId = string.Empty;
            }
            var audit = raid as Audit;
            // With no multiraid tag, definition A, chest B and reward C, the text is " A | B | C"
            // with a leading space. With the tag, two spaces follow it.
            m_text.text = string.Format("{0} {1} | {2} | {3}", multiraid ? "(MULTIRAID) " : string.Empty, audit.Definition.ID, id, rewardId);   
        }
        else
        {
            m_text.text = "PVP"; 
        }                
    }
    #endregion
    

    
}
