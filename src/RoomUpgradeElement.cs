using Clicker.Core;
using MelriLor;
using UnityEngine;

public class RoomUpgradeElement : MonoBehaviour
{
    [SerializeField]
    private CurrencyGeneratorRarity m_minRarity;

    [SerializeField]
    private CharacterBounds m_tapBounds;

    [SerializeField]
    private SFXAudioKey m_tapSound;

    [SerializeField]
    private Vector3 m_poofOffset = Vector3.zero;

    [SerializeField]
    private bool m_usesPoof = true;

    /// <summary>
    /// Count acts as an unset value so the first call always applies state.
    /// </summary>
    private CurrencyGeneratorRarity m_currentRarity = CurrencyGeneratorRarity.Count;

    public CharacterBounds TapBounds { get { return m_tapBounds; } }

    public SFXAudioKey GoblinTapSound { get { return m_tapSound; } set { m_tapSound = value; } }

    public void SetCurrentRarity(CurrencyGeneratorRarity rarity, bool isUpgrade)
    {
        if (m_currentRarity != rarity)
        {
            // Compared against the previous rarity before it is overwritten.
            bool hadHigherRarity = rarity > m_currentRarity;
            bool didHaveMinRarity = m_currentRarity >= m_minRarity;

            m_currentRarity = rarity;

            // Hidden whenever the rarity is below this element's minimum.
            gameObject.SetActive(m_currentRarity >= m_minRarity);

            //Only play poof if we got rarer gear (by upgrading)
            //Don't play if we're just viewing another dungeon
            //Only play if this element previously wasn't active
            //Don't play if poof is disabled for this element
            if (isUpgrade && hadHigherRarity && didHaveMinRarity == false && m_usesPoof && m_currentRarity >= m_minRarity)
            {
                Transform poofParent = GetPoofParent();
                GoblinPoof poof = ManagerCollection.Get<PoolManager>().CreateGoblinPoof(poofParent);
                poof.SetPosition(transform.position + m_poofOffset);
            }

        }
    }

    private Transform GetPoofParent()
    {
        Transform result = transform;

        // Walks up to the ancestor named "3D"; with no such ancestor this runs past the root onto
        // null.
        while (result.name != "3D")
        {
            result = result.parent;
        }

        return result;
    }
}
