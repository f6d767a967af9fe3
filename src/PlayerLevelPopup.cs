using UnityEngine;
using UnityEngine.UI;


public class PlayerLevelPopup : Popup
{
    [SerializeField] ScrollRectContentLayout m_scrollContent;
    [SerializeField] PlayerLevelPerkListPopulator m_populator;
    [SerializeField] GameObject badge;


    #region Unity
    public void OnEnable()
    {
        Populate();
    }

    protected override void Awake()
    {
        base.Awake();
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    public override void Close()
    {
        base.Close();
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Works out how many perks are unlocked, fills the list, then records this level as viewed.
    /// </summary>
    public void Populate()
    {
        var playerLevel = ManagerCollection.Get<PlayerLevel>();

        int currentPointsInLevel;
        int cumulativePointsInLevel;
        // Get the current player level, and the number of points the player has in that level
        int currentPlayerLevel = playerLevel.DetermineLevel(out currentPointsInLevel, out cumulativePointsInLevel);

        // see how many perks have been unlocked
        int viewedPerkCount = 0;

        for (int i = 0; i < playerLevel.Perks.Count; ++i)
        {
            if (playerLevel.Perks[i].RequiredLevel <= currentPlayerLevel)
            {
                ++viewedPerkCount;
            }
        }

        // never show more perks than there are defined, as a player may go over max level
        int firstPerkIndex = Mathf.Min(viewedPerkCount, playerLevel.Perks.Count - 1);

        // Must be passed before ViewedLevel is overwritten below, or no perk would show as new.
        m_populator.SetPlayerLevel(playerLevel.ViewedLevel, currentPlayerLevel, firstPerkIndex);

        //now tell the player level manager we've seen the new perks, so we don't get spammed about new perks
        playerLevel.ViewedLevel               = currentPlayerLevel;
        playerLevel.ViewedLevelUp = false;

        // One row per perk from index 0 up to firstPerkIndex.
        m_scrollContent.ElementCount = firstPerkIndex + 1;
        m_scrollContent.Repopulate();
        m_scrollContent.JumpToIndex(1);
        SubscriptionManager subscriptionManager = ManagerCollection.Get<SubscriptionManager>();
		badge.SetActive(subscriptionManager.AnyAreActive); 
    }
    #endregion
}
