/*
 * Drives one dungeon room's visuals and input. It binds to the currency generator at its index in
 * the current environment. As that generator's count changes, it switches the purchased and
 * unpurchased UI, models, facades and looping audio; when the level changes, it pushes the rarity
 * to the upgrade elements. RoomCollection calls Initialise with the room's index, which finds
 * child parts by path and subscribes to environment and multi-buy events; the generator itself is
 * bound only when the environment index changes. PvP and defense-setup calls override the visuals
 * and suspend count-driven updates until the matching return call. Taps are tried on raiders
 * first, then on goblin upgrade elements.
 */
using System;
using System.Collections.Generic;
using Clicker;
using Clicker.Core;
using UnityEngine;

public class RoomUI : AFloor
{
    /// <summary>
    /// -1 until Initialise runs; it selects the generator, offsets the ambient sound key and forms
    /// the tutorial ids.
    /// </summary>
    private int m_generatorIndex = -1;

    private RoomUIPurchasedState m_purchasedState;

    private RoomUIUnpurchasedState m_unpurchasedState;

    private EnvironmentDarkenator m_darkenator;

    private Animator m_content3DAnimator;

    private Animator m_pvpRewardAnimator;

    private AudioProducer m_audioController;

    private RaidLocators m_raidLocators;

    private Clicker.Core.CurrencyGenerator m_generator;

    private Transform m_roomParentUI;

    private bool m_isRoof;

    private RoofInstantiator m_roofInstantiator;

    private GameObject m_unpurchasedRoom;

    private GameObject m_purchasedRoom;

    private GameObject m_unpurchasedFacade;

    private GameObject m_purchasedFacade;

    private TapDamageManager m_tapDamageManager;

    /// <summary>
    /// False during PvP and defense setup, where OnCountChanged ignores count changes so that
    /// purchases don't overwrite the forced visuals.
    /// </summary>
    private bool m_inOwnDungeon = true;

    /// <summary>
    /// Lazily filled cache of upgrade elements under this room, inactive ones included; it is
    /// filled on the first rarity refresh and reused by goblin taps.
    /// </summary>
    private List<RoomUpgradeElement> m_roomUpgradeComponents = new List<RoomUpgradeElement>();

    private RaidManager m_raidManager;

    [SerializeField]
    private TutorialVisualTarget m_NUFTarget;

    [SerializeField]
    private TutorialVisualTarget m_NUFBiggerTarget;

    [SerializeField]
    private Animator m_animator;

    public int Index
    {
        get
        {
            return m_generatorIndex;
        }
    }

    public RoomUIPurchasedState PurchasedState
    {
        get
        {
            return m_purchasedState;
        }
    }

    public AudioProducer SoundController
    {
        get
        {
            return m_audioController;
        }
    }

    /// <summary>
    /// False until an environment change has bound a generator.
    /// </summary>
    public bool IsPurchased
    {
        get
        {
            return m_generator == null ? false : m_generator.IsPurchased;
        }
    }

    public override Transform DamageNumberContainer
    {
        get
        {
            return base.transform;
        }
    }

    public override RaidLocators RaidLocators
    {
        get
        {
            return m_raidLocators;
        }
    }

    public override Transform RoomUIContainer
    {
        get
        {
            return m_roomParentUI;
        }
    }

    /// <summary>
    /// Expects children at "3D", "2D/PVPReward", "2D/RoomUI" and "2D/RoomHitArea". Index 3 yields
    /// the tutorial ids "room_3", "room_bigger_3" and "room_hit_area_3".
    /// </summary>
    public void Initialise(int index)
    {
        m_generatorIndex = index;
        m_purchasedState = GetComponentInChildren<RoomUIPurchasedState>();
        m_unpurchasedState = GetComponentInChildren<RoomUIUnpurchasedState>();
        m_darkenator = GetComponentInChildren<EnvironmentDarkenator>();
        m_content3DAnimator = transform.Find("3D").GetComponentInChildren<Animator>();
        if (m_content3DAnimator == null)
        {
            DKCLog.Warning("No Animator within 3D room for room " + index, new object[0]);
        }
        m_audioController = transform.Find("3D").GetComponentInChildren<AudioProducer>();
        if (m_audioController == null)
        {
            DKCLog.Warning("No AudioProducer within 3D room for room " + index, new object[0]);
        }
        m_pvpRewardAnimator = transform.Find("2D/PVPReward").GetComponentInChildren<Animator>();
        m_roomParentUI = transform.Find("2D/RoomUI");
        if (m_roomParentUI == null)
        {
            DKCLog.Error("No UI Parent in room " + index, new object[0]);
        }
        m_NUFTarget.SetTargetId("room_" + index.ToString());
        m_NUFBiggerTarget.SetTargetId("room_bigger_" + index.ToString());
        // Moving the UI parent to last sibling puts it after its siblings, which Unity UI draws on
        // top.
        m_roomParentUI.SetAsLastSibling();
        HitArea component = transform.Find("2D/RoomHitArea").GetComponent<HitArea>();
        MonobehaviourExtensions.RequireComponent<TutorialVisualTarget>(component.gameObject).SetTargetId("room_hit_area_" + index.ToString());
        // m_generator stays null until the environment index changes after this, so calls that
        // read it, such as ReturningFromPvP, depend on that event having fired.
        SingletonInstance<EnvironmentManager>.Instance.OnEnvironmentIndexChanged += OnEnvironmentIndexChanged;
        EnvironmentManager.Context.OnMultiBuyValueChanged += UpdatePrices;
    }

    public void InitialiseLocators(RaidLocators locators)
    {
        m_raidLocators = locators;
    }

    /// <summary>
    /// m_isRoof follows from passing a roof instantiator; a roof keeps its unpurchased object shown
    /// and rebuilds the roof in ChangePurchasedState instead of swapping models.
    /// </summary>
    public void InitialiseRoomVisuals(GameObject unpurchased, GameObject purchased, GameObject purchasedFacade, RoofInstantiator roofInstantiator = null)
    {
        m_unpurchasedRoom = unpurchased;
        m_purchasedRoom = purchased;
        m_purchasedFacade = purchasedFacade;
        m_roofInstantiator = roofInstantiator;
        m_isRoof = (roofInstantiator != null);
    }

    /// <summary>
    /// Shows the purchased model and facade whatever the real purchase state is, and hides both
    /// state UIs and the darkenator.
    /// </summary>
    public void GoingToPvP()
    {
        m_inOwnDungeon = false;
        m_purchasedState.SetActive(false);
        m_unpurchasedState.SetActive(false);
        m_darkenator.SetActive(false);
        if (m_unpurchasedRoom != null)
        {
            m_unpurchasedRoom.SetActive(false);
        }
        if (m_purchasedRoom != null)
        {
            m_purchasedRoom.SetActive(true);
        }
        if (m_unpurchasedFacade != null)
        {
            m_unpurchasedFacade.SetActive(false);
        }
        if (m_purchasedFacade != null)
        {
            m_purchasedFacade.SetActive(true);
        }
    }

    /// <summary>
    /// Restores the visuals from the generator's real purchase state, so a generator must already
    /// be bound.
    /// </summary>
    public void ReturningFromPvP()
    {
        m_inOwnDungeon = true;
        ChangePurchasedState(m_generator.IsPurchased);
    }

    /// <summary>
    /// Gives the same forced purchased look as GoingToPvP, except that the purchased state UI stays
    /// visible.
    /// </summary>
    public void EnteringDefenseSetup()
    {
        m_inOwnDungeon = false;
        m_purchasedState.SetActive(true);
        m_unpurchasedState.SetActive(false);
        m_darkenator.SetActive(false);
        if (m_unpurchasedRoom != null)
        {
            m_unpurchasedRoom.SetActive(false);
        }
        if (m_purchasedRoom != null)
        {
            m_purchasedRoom.SetActive(true);
        }
        if (m_unpurchasedFacade != null)
        {
            m_unpurchasedFacade.SetActive(false);
        }
        if (m_purchasedFacade != null)
        {
            m_purchasedFacade.SetActive(true);
        }
    }

    public void ExitingDefenseSetup()
    {
        m_inOwnDungeon = true;
        ChangePurchasedState(m_generator.IsPurchased);
    }

    /// <summary>
    /// The sound plays even when the reward animator is not initialized; only the trigger is
    /// skipped.
    /// </summary>
    public void OnKeyGained(bool pointsOnly = false)
    {
        if (pointsOnly)
        {
            if (m_pvpRewardAnimator.isInitialized)
            {
                m_pvpRewardAnimator.SetTrigger("PointsOnly");
            }
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidPVPPointNoKey, null);
        }
        else
        {
            if (m_pvpRewardAnimator.isInitialized)
            {
                m_pvpRewardAnimator.SetTrigger("KeyGained");
            }
            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidPVPKey, null);
        }
    }

    public void OnRoomDestroyed()
    {
        if (m_pvpRewardAnimator.isInitialized)
        {
            m_pvpRewardAnimator.SetTrigger("RoomLost");
        }
    }

    public void ResetAnimation()
    {
        if (m_pvpRewardAnimator.isInitialized)
        {
            m_pvpRewardAnimator.Play("KeyDefault");
        }
    }

    private void UpdatePrices()
    {
        m_purchasedState.RefreshPriceOnPurchaseButton();
        m_unpurchasedState.RefreshPriceOnPurchaseButton();
    }

    /// <summary>
    /// Removes the handlers from the previous generator before binding the new one, so count and
    /// level events from the old environment stop reaching this room. If no generator exists at
    /// this index, an error is logged and m_generator stays null; otherwise both state UIs, the
    /// audio, the visuals and the rarity are set up again from the new generator.
    /// </summary>
    private void OnEnvironmentIndexChanged()
    {
        if (m_generator != null)
        {
            m_generator.OnCountChanged -= OnCountChanged;
            m_generator.OnLevelChanged -= OnLevelChanged;
        }
        CurrencyGeneratorGroup currencyGeneratorList = EnvironmentManager.CurrencyGeneratorList;
        m_generator = currencyGeneratorList.GetGenerator(m_generatorIndex);
        if (m_generator == null)
        {
            DKCLog.Error("Room missing generator! " + base.name + " - " + m_generatorIndex, new object[0]);
        }
        if (m_generator != null)
        {
            m_generator.OnCountChanged += OnCountChanged;
            m_generator.OnLevelChanged += OnLevelChanged;
            m_purchasedState.Initialise(m_generator);
            m_unpurchasedState.Initialise(m_generator);
            ToggleAudio(m_generator.IsPurchased);
            ChangePurchasedState(m_generator.IsPurchased);
            RefreshRoomRarity(m_generator.CurrentLevel.Rarity, fromEvent: false);
        }
    }

    /// <summary>
    /// Performs the same binding as the event handler, but also clears the cached upgrade elements
    /// so they are collected again from the current children.
    /// </summary>
    public void OnEnvironmentIndexChangedOverride()
    {
        if (m_generator != null)
        {
            m_generator.OnCountChanged -= OnCountChanged;
            m_generator.OnLevelChanged -= OnLevelChanged;
        }
        CurrencyGeneratorGroup currencyGeneratorList = EnvironmentManager.CurrencyGeneratorList;
        m_generator = currencyGeneratorList.GetGenerator(m_generatorIndex);
        if (m_generator == null)
        {
            DKCLog.Error("Room missing generator! " + base.name + " - " + m_generatorIndex, new object[0]);
        }
        if (m_generator != null)
        {
            m_generator.OnCountChanged += OnCountChanged;
            m_generator.OnLevelChanged += OnLevelChanged;
            m_purchasedState.Initialise(m_generator);
            m_unpurchasedState.Initialise(m_generator);
            ToggleAudio(m_generator.IsPurchased);
            ChangePurchasedState(m_generator.IsPurchased);
            RefreshRoomRarity(m_generator.CurrentLevel.Rarity, fromEvent: false, clearRoomUpgradeComponents: true);
        }
    }

    /// <summary>
    /// Count transitions: 0 to 0 rereads the purchase state; 0 to 3 switches to purchased and plays
    /// the level-up from 0 to 3; 3 to 0 switches to unpurchased; 3 to 5 only plays the level-up.
    /// Nothing happens outside the own dungeon.
    /// </summary>
    private void OnCountChanged(int oldCount, int newCount)
    {
        if (m_inOwnDungeon)
        {
            if (oldCount == 0 && newCount == 0)
            {
                ChangePurchasedState(m_generator.IsPurchased);
            }
            else if (oldCount == 0 && newCount > 0)
            {
                ChangePurchasedState(true);
                m_purchasedState.OnRoomLeveledUp(oldCount, newCount);
            }
            else if (oldCount > 0 && newCount == 0)
            {
                ChangePurchasedState(false);
            }
            else
            {
                m_purchasedState.OnRoomLeveledUp(oldCount, newCount);
            }
        }
    }

    private void ChangePurchasedState(bool isPurchased)
    {
        m_purchasedState.SetActive(isPurchased);
        m_unpurchasedState.SetActive(!isPurchased);
        // The darkenator is switched off in both states.
        m_darkenator.SetActive(false);
        ToggleAudio(isPurchased);
        if (m_isRoof)
        {
            m_unpurchasedRoom.SetActive(true);
            if (m_roofInstantiator != null)
            {
                m_roofInstantiator.InstantiateRoof(EnvironmentManager.CurrentEnvironmentIndex, null);
            }
        }
        else
        {
            if (m_unpurchasedRoom != null)
            {
                m_unpurchasedRoom.SetActive(!isPurchased);
            }
            if (m_purchasedRoom != null)
            {
                m_purchasedRoom.SetActive(isPurchased);
            }
        }
        if (m_unpurchasedFacade != null)
        {
            m_unpurchasedFacade.SetActive(!isPurchased);
        }
        if (m_purchasedFacade != null)
        {
            m_purchasedFacade.SetActive(isPurchased);
        }
    }

    /// <summary>
    /// Returns early when audio is already in the wanted state, so repeated calls don't restart the
    /// loop.
    /// </summary>
    private void ToggleAudio(bool active)
    {
        if (SoundController == null)
        {
            return;
        }

        if (active == SoundController.SoundsEnabled)
        {
            return;
        }

        SoundController.SoundsEnabled = active;
        if (active)
        {
            // The key is offset by the generator index, so room 2 loops the key two places after
            // room 0's.
            SoundController.PlaySound((SFXAudioKey)1261 + m_generatorIndex, true, true);
        }
        else
        {
            SoundController.StopAllSounds();
        }
    }

    private void OnLevelChanged(Clicker.Core.CurrencyGeneratorLevelDefinition oldLevel, Clicker.Core.CurrencyGeneratorLevelDefinition newLevel)
    {
        // A null old level counts as a level change; otherwise rarity is refreshed only when the
        // level number differs.
        if (oldLevel == null || oldLevel.Level != newLevel.Level)
        {
            m_purchasedState.OnRoomRarityLeveledUp(oldLevel, newLevel);
            RefreshRoomRarity(newLevel.Rarity, fromEvent: true);
        }
        // Without an old level, the previous rarity is taken as Bronze, so a first level of any
        // other rarity triggers the shake.
        CurrencyGeneratorRarity currencyGeneratorRarity = (oldLevel != null) ? oldLevel.Rarity : CurrencyGeneratorRarity.Bronze;
        if (currencyGeneratorRarity != newLevel.Rarity && m_pvpRewardAnimator.isInitialized)
        {
            m_animator.SetTrigger("RoomShake");
        }
    }

    /// <summary>
    /// Passing clearRoomUpgradeComponents forces the cache to be rebuilt; an empty cache is also
    /// refilled, with inactive children included.
    /// </summary>
    private void RefreshRoomRarity(Clicker.Core.CurrencyGeneratorRarity rarity, bool fromEvent, bool clearRoomUpgradeComponents = false)
    {
        if (clearRoomUpgradeComponents)
        {
            m_roomUpgradeComponents.Clear();
        }
        if (m_roomUpgradeComponents.Count == 0)
        {
            GetComponentsInChildren(true, m_roomUpgradeComponents);
        }
        for (int i = 0; i < m_roomUpgradeComponents.Count; i++)
        {
            m_roomUpgradeComponents[i].SetCurrentRarity(rarity, fromEvent);
        }
    }

    public override bool TapRoom(Vector3 tappedScreenPosition)
    {
        // The base tap always runs first; goblins are tried only when no raider was hit.
        base.TapRoom(tappedScreenPosition);
        if (TapRaiders(tappedScreenPosition))
        {
            return true;
        }
        if (TapRoomGoblins(tappedScreenPosition))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Goblin taps need a cached upgrade element, the own dungeon and a purchased room (count above
    /// zero).
    /// </summary>
    private bool TapRoomGoblins(Vector3 screenPosition)
    {
        if (m_roomUpgradeComponents.Count == 0)
        {
            return false;
        }
        if (!EnvironmentManager.IsInOwnDungeon)
        {
            return false;
        }
        if (m_generator.Count == 0)
        {
            return false;
        }
        if (m_raidManager == null)
        {
            m_raidManager = ManagerCollection.Get<RaidManager>();
        }
        Raid currentRaid = m_raidManager.GetCurrentRaid();
        // While an active raid in this environment has reached this room's index or beyond,
        // goblins don't react.
        if (RaidManager.IsActive(currentRaid) && currentRaid.Environment.Index == EnvironmentManager.CurrentEnvironmentIndex && currentRaid.RoomIndexReached >= m_generatorIndex)
        {
            return false;
        }
        Vector3 position = base.transform.position;
        Camera environmentCamera = SingletonInstance<Cameras>.Instance.EnvironmentCamera;
        screenPosition = new Vector3(screenPosition.x, screenPosition.y, environmentCamera.nearClipPlane);
        // Casts from the tap point through the plane of the first upgrade element; if the ray
        // misses, the room's own position is tested instead.
        Ray ray = environmentCamera.ScreenPointToRay(screenPosition);
        Plane plane = new Plane(-m_roomUpgradeComponents[0].transform.forward, m_roomUpgradeComponents[0].transform.position);
        float distance = default(float);
        if (plane.Raycast(ray, out distance))
        {
            position = ray.GetPoint(distance);
        }
        for (int i = 0; i < m_roomUpgradeComponents.Count; i++)
        {
            RoomUpgradeElement roomUpgradeElement = m_roomUpgradeComponents[i];
            if (!roomUpgradeElement.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (roomUpgradeElement.TapBounds == null)
            {
                continue;
            }
            Bounds bounds = roomUpgradeElement.TapBounds.GetBounds();
            // Setting z to the bounds' minimum makes the containment test depend only on x and y.
            position.z = bounds.min.z;
            if (bounds.Contains(position))
            {
                AudioSource x = ManagerCollection.Get<SoundManager>().PlayPokeSound(roomUpgradeElement.GoblinTapSound, null);
                // Reports the tap as handled only if a poke sound actually started.
                return x != null;
            }
        }
        return false;
    }

    public override bool TapRaiders(Vector3 tappedScreenPosition)
    {
        if (m_tapDamageManager == null)
        {
            m_tapDamageManager = ManagerCollection.Get<TapDamageManager>();
        }
        // The TapDamageManager is fetched on the first tap and then cached.
        return m_tapDamageManager.TryTap(tappedScreenPosition, RaidLocators, Index);
    }
}
