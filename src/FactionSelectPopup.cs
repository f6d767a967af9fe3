/*
 * Runs a three-position faction carousel. rotationIndex 0, 1 and 2 fire the animator triggers
 * SetCrane, SetTiger and SetMonkey. When an animation finishes, the faction at the current index
 * is selected across all items. On Awake, the popup initialises the items and rotates to a faction
 * that is badly needed, or to Tiger if none is. Choosing a real faction defers
 * FactionsManager.SetFaction until the FactionJoinedPopup closes, while Faction.Null is applied at
 * once.
 */
using System.Collections.Generic;
using UnityEngine;

public class FactionSelectPopup : Popup
{

    [SerializeField] private FactionJoinedPopup factionJoinedPopup;
    [SerializeField] private FactionSelectTutorial factionSelectTutorial;

    [SerializeField]
    private List<FactionSelectItem> factionItems;

    private string[] triggers = { "SetCrane", "SetTiger", "SetMonkey" };
    /// <summary>
    /// Must stay between 0 and 2, because it indexes triggers. It starts at 1, the Tiger position.
    /// </summary>
    private int rotationIndex = 1;

    protected override void Awake()
    {
        base.Awake();
        // Clears all three position triggers before Initialise rotates to the starting faction, so
        // only that faction's trigger is left set.
        m_popAnimator.ResetTrigger(triggers[0]);
        m_popAnimator.ResetTrigger(triggers[1]);
        m_popAnimator.ResetTrigger(triggers[2]);
        Initialise();
    }

    public void Initialise()
    {
        InitialiseItems();
        IdentifyRecruitment();
    }

    public void SelectFaction(Faction f)
    {
        SetSelectionStates(f);
    }

    public void JoinFaction(Faction f)
    {
        SetJoinStates(f);
    }
    #region Private Methods
    private void InitialiseItems()
    {
        if (factionItems == null) 
            return;
        for (int i = 0; i < factionItems.Count; i++)
        {
            factionItems[i].Initialise(this);
        }
    }

    private void SetSelectionStates(Faction f)
    {
        if (factionItems == null) 
            return;
        for (int i = 0; i < factionItems.Count; i++)
        {
            factionItems[i].SetSelectionState(f);
            // Resets every item's select area to Default. This undoes the Disabled lock that
            // RotateFactionDirect applies while recruiting.
            factionItems[i].SetSelectButtonAreaState(FactionSelectItem.State.Default);
        }
    }

    private void SetJoinStates(Faction f)
    {
        if (factionItems == null)
            return;

        for (int i = 0; i < factionItems.Count; i++)
        {
            factionItems[i].SetJoinState(f);
        }
    }
    #endregion

    public void ChooseFactionBear()
    {
        ChooseFaction(Faction.Tiger);
    }

    public void ChooseFactionCrane()
    {
        ChooseFaction(Faction.Crane);
    }

    public void ChooseFactionNull()
    {
        ChooseFaction(Faction.Null);
    }

    /// <summary>
    /// The int is cast straight to Faction with no range check, so callers must pass a defined
    /// Faction value.
    /// </summary>
    public void ChooseFaction(int factionId)
    {
        ChooseFaction((Faction)factionId);
    }

    public void ChooseFaction(Faction f)
    {
        FactionsManager fm = ManagerCollection.Get<FactionsManager>();
        if (fm == null)
            return;

        // Faction.Null is stored at once. Any other faction is stored only when
        // FactionJoinedPopup.Close runs the callback, and the choice is tracked at that same
        // moment.
        if (f == Faction.Null)
        {
            fm.SetFaction(f);
        }
        else
        {
            System.Action callback = () =>
            {
                fm.SetFaction(f);
                Tracking.TrackFactionChoice();
            };

            factionSelectTutorial.Hide();
            factionJoinedPopup.Show(callback, f);
        }
    }

    /// <summary>
    /// Shows each item's recruitment label and picks the starting position. When several factions
    /// are badly needed, the last one in list order wins, because each match overwrites
    /// recruitingFaction. With none, it falls back to Tiger at position 1. Crane maps to 0 and
    /// Monkey to 2.
    /// </summary>
    private void IdentifyRecruitment()
    {
        bool isRecruiting = false;
        Faction recruitingFaction = Faction.Null;
        for (int i = 0; i < factionItems.Count; i++)
        {
            factionItems[i].underdogBonusText.SetActive(false);
            factionItems[i].disableRecruitmentText.SetActive(false);
            switch (ManagerCollection.Get<SchoolRankManager>().GetFactionRecruitmentState(factionItems[i].Faction))
            {
                case Recruitment.not_recruiting:
                    factionItems[i].disableRecruitmentText.SetActive(true);
                    break;
                case Recruitment.badly_needed:
                    factionItems[i].underdogBonusText.SetActive(true);
                    recruitingFaction = factionItems[i].Faction;
                    isRecruiting = true;
                    break;
                default:
                    break;
            }
        }

        if (!isRecruiting)
            recruitingFaction = Faction.Tiger;

        switch (recruitingFaction)
        {
            case Faction.Tiger: { RotateFactionDirect(1); break; }
            case Faction.Crane: { RotateFactionDirect(0); break; }
            case Faction.Monkey: { RotateFactionDirect(2); break; }
            default:
                break;
        }
    }


    /// <summary>
    /// Wraps the index for steps of one. From 2 with +1, the value 3 becomes 0. From 0 with -1, the
    /// value -1 becomes 2.
    /// </summary>
    public void RotateFaction(int val)
    {
        rotationIndex += val;
        if (rotationIndex > 2)
        {
            rotationIndex = 0;
        }

        if (rotationIndex < 0)
        {
            rotationIndex = 2;
        }
        RotateFactionDirect(rotationIndex);
    }
    
    public void RotateFactionDirect(int val)
    {
        bool hasRecruit = false;
        for (int i = 0; i < factionItems.Count; i++)
        {
            if (ManagerCollection.Get<SchoolRankManager>().GetFactionRecruitmentState(factionItems[i].Faction) ==
                Recruitment.badly_needed)
            {
                hasRecruit = true;
                break;
            }
        }

        // While any faction is badly needed, every select area is locked. The areas unlock again
        // when OnAnimationComplete calls SelectFaction.
        if (hasRecruit)
        {
            for (int i = 0; i < factionItems.Count; i++)
            {
                factionItems[i].SetSelectButtonAreaState(FactionSelectItem.State.Disabled);
            }
        }
        
        // The trigger for the old position is cleared first, so only the new position's trigger
        // stays set on the animator.
        m_popAnimator.ResetTrigger(triggers[rotationIndex]);
        rotationIndex = val;
        m_popAnimator.SetTrigger(triggers[rotationIndex]);

        // Position 0 shows the description of item 1, position 1 shows item 0, and position 2
        // shows item 2. The order of factionItems must match this mapping.
        switch (rotationIndex)
        {
            case 0: factionItems[1].DisplayFactionDescription(); break;
            case 1: factionItems[0].DisplayFactionDescription(); break;
            case 2: factionItems[2].DisplayFactionDescription(); break;
            default:
                break;
        }
    }

    public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnAnimationComplete(animator, stateInfo, layerIndex);
        // Selection follows the index after any animation state finishes, not when the index
        // changes. Items therefore become Selected or Unselected only once the rotation has
        // played.
        switch (rotationIndex)
        {
            case 0: SelectFaction(Faction.Crane); break;
            case 1: SelectFaction(Faction.Tiger); break;
            case 2: SelectFaction(Faction.Monkey); break;
        }
    }
}
