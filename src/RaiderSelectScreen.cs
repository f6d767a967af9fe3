/*
 * Popup for choosing defenders to send raiding. Awake creates a fixed number of rows and sets up a
 * paginator over all defenders; each page change fills the rows from the defender list. Row
 * buttons call back here to toggle a selection or adopt a defender. SendToRaid submits the
 * selection, clears the defenders and closes the popup.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.PCubed.Services;

using UnityEngine;

public class RaiderSelectScreen : Popup
{
    [SerializeField] private Transform m_container;
    [SerializeField] private GameObject m_itemTemplate;
    [SerializeField] private int m_numItems;
    [SerializeField] private Paginator m_paginator;

    List<Character> m_defenders = new List<Character>();
    /// <summary>
    /// Returns the live list rather than a snapshot, so callers see later selection changes.
    /// </summary>
    public List<Character> SelectedDefenders
    {
        get { return m_defenders; }
    }

    List<SpellCard> m_spellCards = new List<SpellCard>();
    public List<SpellCard> SelectedSpellCards
    {
        get { return m_spellCards; }
    }

    protected override void Awake()
    {
        base.Awake();

        for (int i = 0; i < m_numItems; ++i)
        {
            GameObject inst = Instantiate(m_itemTemplate);
            inst.transform.SetParent(m_container);
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localScale = Vector3.one;
        }

        m_defenders.Clear();
        // The page size equals the number of rows created above.
        m_paginator.Initialise(ManagerCollection.Get<CharacterManager>().Defenders.Count, m_numItems, OnRepaginate);
        m_paginator.Page = 0;
    }

    void OnRepaginate(int start, int end)
    {
        List<Defender> list = ManagerCollection.Get<CharacterManager>().Defenders;

        // Each container child maps to list position start plus its child index, and children
        // without a row component are skipped but still use up an index. For example, with start 6
        // and 8 defenders, children 0 and 1 get defenders 6 and 7 and the rest get null, which
        // Refresh hides.
        for (int i = 0; i < m_container.childCount; ++i)
        {
            RaiderSelectItem item = m_container.GetChild(i).GetComponent<RaiderSelectItem>();
            if (item != null)
            {
                int listIndex = start + i;
                if (listIndex < list.Count)
                {
                    item.Populate(this, list[listIndex]);
                }
                else
                {
                    item.Populate(this, null);
                }
                item.Refresh(m_defenders);
            }
        }
    }

    public void Select(RaiderSelectItem item, Defender defender)
    {
        // Selecting a defender that is already selected removes it, so the button toggles.
        if (m_defenders.Contains(defender))
        {
            m_defenders.Remove(defender);
        }
        else
        {
            m_defenders.Add(defender);
        }
        item.Refresh(m_defenders);
    }

    public void Buy(RaiderSelectItem item, Defender defender)
    {
        defender.Adopt();
        item.Refresh(m_defenders);
    }

    public void SendToRaid()
    {
        ManagerCollection.Get<OnlineServiceManager>().GoRaiding(m_defenders, m_spellCards);
        m_defenders.Clear();
        Close();
    }
}
