/*
 * One row in the raider selection grid. The screen gives it a defender through Populate, and
 * Refresh shows the owned, available or locked layout for that defender. Buy and Select forward to
 * the screen, which changes the state and then refreshes this row.
 */
using System;
using System.Collections.Generic;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class RaiderSelectItem : DefenderSelectItem
{
    RaiderSelectScreen m_raiderScreen;

    public void Populate(RaiderSelectScreen screen, Defender defender)
    {
        m_raiderScreen = screen;
        m_defender = defender;
    }

    public void Refresh(List<Character> defenderList)
    {
        // A row with no screen or no defender has no entry on the current page and is hidden.
        if (m_raiderScreen != null && m_defender != null)
        {
            gameObject.SetActive(true);

            // Owned takes precedence over unlocked, and a defender that is neither shows the
            // locked layout.
            if (m_defender.IsOwned)
            {
                m_owned.m_container.SetActive(true);
                m_available.m_container.SetActive(false);
                m_locked.m_container.SetActive(false);
                m_owned.m_name.text = string.Format("Level {0}: {1}", m_defender.Level, m_defender.Definition.ID);
                m_owned.m_description.text = m_defender.Definition.Description;

                // Collects every Text under the select button's parent, inactive ones included, so
                // that all labels read the same.
                Text[] texts = m_owned.m_select.transform.parent.GetComponentsInChildren<Text>(true);
                // The label reflects whether this defender is already in the screen's selection
                // list.
                if (defenderList.Contains(m_defender))
                {
                    texts.SetText("UNSELECT");
                }
                else
                {
                    texts.SetText("SELECT");
                }
            }
            else if (m_defender.IsUnlocked)
            {
                m_owned.m_container.SetActive(false);
                m_available.m_container.SetActive(true);
                m_locked.m_container.SetActive(false);
                m_available.m_name.text = m_defender.Definition.ID;
            }
            else
            {
                m_owned.m_container.SetActive(false);
                m_available.m_container.SetActive(false);
                m_locked.m_container.SetActive(true);
                m_locked.m_name.text = m_defender.Definition.ID;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public override void Buy()
    {
        if (m_defender != null)
        {
            m_raiderScreen.Buy(this, m_defender);
        }
    }

    public override void Select()
    {
        if (m_defender != null)
        {
            m_raiderScreen.Select(this, m_defender);
        }
    }
}
