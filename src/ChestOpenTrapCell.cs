/*
 * Fills one trap reward cell with the trap's frame at its resulting level, its rarity frame and
 * its duplicate count.
 */
using UnityEngine;

public class ChestOpenTrapCell : MonoBehaviour
{
    [SerializeField]
    private TrapFrameDisplay m_frameDisplay;

    [SerializeField]
    private CollectableFramePopulator m_monsterRarity;

    [SerializeField]
    private CollectableDuplicateDisplay m_duplicateDisplay;

    public void Initialise(Trap trap, int duplicates, int levels)
    {
        // The frame shows current level plus gain, so 4 plus 2 is drawn at 6.
        m_frameDisplay.SetTrap(trap, trap.Level + levels);
        m_monsterRarity.Populate(trap);

        m_duplicateDisplay.gameObject.SetActive(true);
        m_duplicateDisplay.Initialise(trap, duplicates);
    }
}
