/*
 * Fills one monster reward cell with the defender's frame at its resulting level, its rarity frame
 * and its duplicate count.
 */
using UnityEngine;

public class ChestOpenMonsterCell : MonoBehaviour
{
    [SerializeField]
    private MonsterFrameDisplay m_frameDisplay;

    [SerializeField]
    private CollectableFramePopulator m_monsterRarity;

    [SerializeField]
    private CollectableDuplicateDisplay m_duplicateDisplay;

    public void Initialise(Defender defender, int duplicates, int levels)
    {
        // levels is a gain, so a level 3 defender given levels 2 is drawn at level 5.
        m_frameDisplay.SetDefender(defender, defender.Level + levels);
        m_monsterRarity.Populate(defender);

        m_duplicateDisplay.gameObject.SetActive(true);
        m_duplicateDisplay.Initialise(defender, duplicates);
    }
}
