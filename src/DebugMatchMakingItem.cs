/*
 * A debug panel for one matchmaking pass. It lists the opponents considered in that pass with a
 * level and rank breakdown, and it marks the ones that did not carry over to the next pass.
 * Initialize stores the pass's list, the next pass's list and the pass number, then Populate
 * redraws everything. Each button handler changes one piece of state (expanded toggle, sort order,
 * ID filter or a visibility button) and then calls Populate again. Populate reads the buttons'
 * IsCTA flags directly as its display state on every rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugMatchMakingItem : MonoBehaviour
{
    [SerializeField]
    private UberButton m_toggleButton;
    [SerializeField]
    private Text m_passText;
    [SerializeField]
    private Text m_passTypeText;
    [SerializeField]
    private Text m_passOpponentsText;
    [SerializeField]
    private GameObject m_contentContainer;
    [SerializeField]
    private Text m_contentText;
    [SerializeField]
    private Text m_breakdownText;
    [SerializeField]
    private UberButton m_showBotsButton;
    [SerializeField]
    private UberButton m_showHumansButton;
    [SerializeField]
    private UberButton m_showNotInNextListButton;
    [SerializeField]
    private Dropdown m_sortDropdown;
    [SerializeField]
    private UberButton m_ascendingButton;
    [SerializeField]
    private InputField m_filterIDField;

    private List<EventData.ConsideredMatch> m_list;
    /// <summary>
    /// Null means there is no following pass to compare against, and IsInNextList then reports
    /// every entry as present.
    /// </summary>
    private List<EventData.ConsideredMatch> m_nextList;
    private int m_pass;
    private string m_filterID;

    enum SortOptions
    {
        Rank
        , Level
        , ID
        , Alias
        , RaidedMessages
    }

    /// <summary>
    /// Options are added in enum declaration order, so SortButtonPressed can cast the dropdown
    /// index straight to SortOptions.
    /// </summary>
    private void Awake()
    {
        string[] enumNames = System.Enum.GetNames(typeof(SortOptions));
        List<Dropdown.OptionData> dropdownOptions = new List<Dropdown.OptionData>();
        for (int i = 0; i < enumNames.Length; i++)
        {
            dropdownOptions.Add(new Dropdown.OptionData(enumNames[i]));
        }

        m_sortDropdown.options = dropdownOptions;
    }

    public void Initialize(List<EventData.ConsideredMatch> list, List<EventData.ConsideredMatch> nextList, int pass)
    {
        m_list = list;
        m_nextList = nextList;
        m_pass = pass;

        // The content starts collapsed, and Populate shows the container only while the toggle
        // button is active.
        m_toggleButton.IsCTA = false;

        Populate();
    }

    public void Populate()
    {
        m_contentContainer.SetVisible(m_toggleButton.IsCTA);

        m_passText.text = "Pass: " + m_pass;

        // Pass numbers outside 0 to 4 get a dash.
        switch (m_pass)
        {
            case 0:
                m_passTypeText.text = "All Users in range";
                break;
            case 1:
                m_passTypeText.text = "Valid Users in range";
                break;
            case 2:
                m_passTypeText.text = "Valid Users of same level or in level range";
                break;
            case 3:
                m_passTypeText.text = "Valid Users of same level or in level range second pass";
                break;
            case 4:
                m_passTypeText.text = "Valid Opponents around Player";
                break;
            default:
                m_passTypeText.text = "-";
                break;
        }

        m_passOpponentsText.text = string.Format("Opponents: {0}", m_list.Count);

        // The breakdown covers the whole list and ignores the filters. It gives a count per user
        // level in ascending order, then one Rank line per entry in list order. Entries without
        // user data count toward no level.
        Dictionary<int, int> levels = new Dictionary<int, int>();
        List < int > rankCounts = new List<int> ();
        for(int i =0; i < m_list.Count;i++)
        {
            LeaderboardEntry entry = m_list[i];
            if (entry.u != null)
            {
                if(!levels.ContainsKey(entry.u.level))
                {
                    levels.Add(entry.u.level, 0);
                }
                levels[entry.u.level] += 1;
            }

            rankCounts.Add(entry.rank);
        }

        string breakdownText = string.Empty;
        List<int> keys = new List<int>(levels.Keys);
        keys.Sort();
        foreach (int key in keys)
        {
            breakdownText += string.Format("Level {0}: x{1}\n", key, levels[key]);
        }

        foreach (int rank in rankCounts)
        {
            breakdownText += string.Format("Rank {0}\n", rank);
        }

        m_breakdownText.text = breakdownText;

        string text = string.Empty;

        for (int i = 0; i < m_list.Count; i++)
        {
            EventData.ConsideredMatch entry = m_list[i];

            // The filter is a substring test on the decimal ID, so '12' matches ID 31245.
            if (!string.IsNullOrEmpty(m_filterID))
            {
                if (!entry.id.ToString().Contains(m_filterID))
                    continue;
            }
            // An active humans button hides human entries, and an active bots button hides every
            // non-human entry.
            if ((entry.bot_type == BotType.Human && m_showHumansButton.IsCTA) || (entry.bot_type != BotType.Human && m_showBotsButton.IsCTA))
                continue;

            // With the next-pass button active, entries missing from the next pass are hidden;
            // otherwise they are kept but tinted.
            bool isInNextList = IsInNextList(entry.id);
            if (!isInNextList && m_showNotInNextListButton.IsCTA)
                continue;

            // Entries absent from the next pass are wrapped in a black color tag to set them
            // apart.
            if(isInNextList)
                text += string.Format("{0}\n", GetLeaderboardEntryString(entry));
            else
                text += string.Format("<color=black>{0}</color>\n", GetLeaderboardEntryString(entry));
        }

        m_contentText.text = "\n" + text;
    }

    bool IsInNextList(long id)
    {
        // A null next list treats every entry as carried over, so nothing is hidden or tinted.
        if (m_nextList == null)
            return true;

        for (int i = 0; i < m_nextList.Count;i++)
        {
            if(m_nextList[i].id == id)
            {
                return true;
            }
        }

        return false;
    }

    string GetLeaderboardEntryString(EventData.ConsideredMatch entry)
    {
        // Missing user data shows the level as 'null' and the monster count as 'bot'.
        return string.Format("{0}:\n\tTier {1}\n\tRank {2}\n\tUser Level {3}\n\tScore {4}\n\tID {5}\n\tBotType {6}\n\tRaided Messages {7}\n\tMonsters In Dungeon: {8}", entry.alias, entry.Tier, entry.rank, entry.u == null ? "null" : entry.u.level.ToString(), entry.score, entry.id,entry.bot_type.ToString(), entry.MessageCount, entry.u == null ? "bot" : entry.u.mon.Count.ToString());
    }

    //=================================================
    //   T O G G L E
    //=================================================
    public void ToggleButtonPressed()
    {
        // Flips the expanded state; Populate then shows or hides the content container to match.
        m_toggleButton.ToggleCTA();

        Populate();
    }

    //=================================================
    //   S O R T   B U T T O N
    //=================================================
    public void SortButtonPressed()
    {
        SortOptions sortType = (SortOptions)m_sortDropdown.value;
        // m_list is the list passed to Initialize, so sorting in place reorders the caller's list
        // too. With the ascending button inactive, values run from low to high; when it is active,
        // each comparison is negated, which reverses the order.
        m_list.Sort
        (
            (a, b) =>
            {
                int returnValue = 0;

                switch (sortType)
                {
                    default:
                    case SortOptions.Rank:
                        returnValue = a.rank.CompareTo(b.rank);
                        break;
                    case SortOptions.Level:
                        // Entries with no user data sort as level -1, below any level of 0 or
                        // higher.
                        int aLevel = a.u != null ? a.u.level : -1;
                        int bLevel = b.u != null ? b.u.level : -1;
                        returnValue = aLevel.CompareTo(bLevel);
                        break;
                    case SortOptions.ID:
                        returnValue = a.id.CompareTo(b.id);
                        break;
                    case SortOptions.Alias:
                        returnValue = a.alias.CompareTo(b.alias);
                        break;
                    case SortOptions.RaidedMessages:
                        returnValue = a.MessageCount.CompareTo(b.MessageCount);
                        break;
                }

                if (m_ascendingButton.IsCTA)
                    returnValue *= -1;

                return returnValue;
            }
        );

        Populate();
    }

    public void FilterButtonPressed()
    {
        // An empty field clears the filter, since Populate skips the test for null or empty text.
        m_filterID = m_filterIDField.text;
        Populate();
    }

    //=================================================
    //   S H O W   B O T S   B U T T O N
    //=================================================
    public void ShowBotsButtonPressed()
    {
        m_showBotsButton.ToggleCTA();

        Populate();
    }

    //=================================================
    //   S H O W   H U M A N S   B U T T O N
    //=================================================
    public void ShowHumansButtonPressed()
    {
        m_showHumansButton.ToggleCTA();

        Populate();
    }

    //=================================================
    //   S H O W   N O T   I N   N E X T   B U T T O N
    //=================================================
    public void ShowNotInNextListButtonPressed()
    {
        m_showNotInNextListButton.ToggleCTA();

        Populate();
    }
}
