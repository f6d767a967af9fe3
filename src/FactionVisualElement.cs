/*
 * Switches on only the configured objects tagged with the active faction and switches the rest
 * off. On enable it subscribes to faction-change events and applies the normal faction, or the
 * raid faction while an attack raid is running; on disable it unsubscribes again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FactionVisualElement : MonoBehaviour
{
    [Serializable]
    public class Pair
    {
        public Faction faction;
        public GameObject element;
    }

    [SerializeField]
    List<Pair> m_elements;
    [SerializeField]
    int roomId = -1;


    // Use this for initialization
    void OnEnable()
    {
        // The room id is cleared on every enable, so a value from SetRoomId lasts only until the
        // next enable.
        roomId = -1;
        ManagerCollection.Get<FactionsManager>().OnFactionUpdate += UpdateVisual;
        ManagerCollection.Get<FactionsManager>().UpdateRoomFaction += UpdateVisual;
        // Any attack raid state other than Nothing means a raid is under way, so the raid faction
        // decides what is shown.
        if (ManagerCollection.Get<OnlineServiceManager>().AttackRaidManager.CurrentState ==
            PVPAttackRaidManager.State.Nothing)
        {
            UpdateVisual(ManagerCollection.Get<FactionsManager>().GetFaction()); 
        }
        else
        {
            UpdateVisual(ManagerCollection.Get<FactionsManager>().GetRaidFaction()); 
        }
        
    }

    void OnDisable()
    {
        ManagerCollection.Get<FactionsManager>().OnFactionUpdate -= UpdateVisual;
        ManagerCollection.Get<FactionsManager>().UpdateRoomFaction -= UpdateVisual;
    }

    void UpdateVisual(Faction activeFaction)
    {
        var factionID = Faction.Null;
        // Entries are handled independently: several entries with the same faction all turn on
        // together, null pairs or missing objects are skipped, and a null or empty list changes
        // nothing.
        if (m_elements != null && m_elements.Count > 0)
        {
            for (int i = 0; i < m_elements.Count; i += 1)
            {
                if (m_elements[i] == null)
                    continue;

                if (m_elements[i].element == null)
                    continue;

                factionID = m_elements[i].faction;
                m_elements[i].element.SetActive(factionID == activeFaction);
            }
        }
    }

    public void SetRoomId(int roomId)
    {
        this.roomId = roomId;
    }

    private void UpdateVisual(Faction faction, int room)
    {
        if (room != roomId)
            return;
    }
}
