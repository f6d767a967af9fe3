/*
 * Holds the UI state of one game area: availability, call-to-action flag, and badge type and
 * count. Only availability is persisted, in a key-value dictionary stored under "GameArea."
 * followed by the area's enum name. Badge and CTA state live only in memory and come from callers.
 */
using MelriLor.Core;
using MelriLor.Core.Storage;

public sealed class GameAreaState : IGameAreaState, IProfileDelegate
{
    public GameAreaState(GameAreas area)
    {
        m_gameArea = area;
        // The enum member's name forms the storage key, so renaming that member points loading at
        // a different key.
        m_profileKey = "GameArea." + area;
    }

    public GameAreas GameArea { get { return m_gameArea; } }
    public BadgeTypes BadgeType { get { return m_badgeType; } }
    public int BadgeCount { get { return m_badgeCount; } }
    public bool IsCTA { get { return m_isCTA; } }
    public bool IsAvailable { get { return m_isAvailable; } }

    public void SetAvailable(bool available)
    {
        m_isAvailable = available;
    }

    public void SetCTA(bool isCta)
    {
        m_isCTA = isCta;
    }

    public void SetBadge(BadgeTypes type, int badgeCount)
    {
        m_badgeType = type;
        m_badgeCount = badgeCount;
    }

    #region IProfileDelegate

    public string Id { get { return m_gameArea.ToString(); } }

    public void SaveProfile()
    {
        DictionaryValue stateProf = KeyValueStorage.GrabDictionary(m_profileKey);
        // Clearing first leaves IsAvailable as the only entry in the stored dictionary.
        stateProf.BulkClear();

        stateProf.BulkSet("IsAvailable", m_isAvailable);

        stateProf.FinishBulk();
    }

    public void LoadProfile()
    {
        DictionaryValue stateProf;
        if (KeyValueStorage.TryGetKeyValue(m_profileKey, out stateProf))
        {
            // A missing dictionary or key keeps the current value, which is false unless
            // SetAvailable ran earlier.
            m_isAvailable = stateProf.Get<bool>("IsAvailable", m_isAvailable);
        }
    }

    public void PostLoadProfile()
    {
    }

    #endregion

    public override string ToString()
    {
        return m_profileKey;
    }


    private BadgeTypes m_badgeType = BadgeTypes.None;
    private int m_badgeCount = 0;
    private bool m_isCTA = false;
    private bool m_isAvailable = false;

    private GameAreas m_gameArea = GameAreas.Invalid;
    private string m_profileKey = string.Empty;
}
