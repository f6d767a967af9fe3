using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Clicker.Core;
using MelriLor.Core.Storage;
using MelriLor.PCubed;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start of the game: builds the managers under its own GameObject, hands them to
/// ManagerCollection, then runs the load steps: the save store, the data, each manager's
/// Initialise, the online connection, the profile, and the update loop.
/// </summary>
public partial class App : MonoBehaviour, IManagerCollection
{
    /// <summary>
    /// In the order they run; the loading screen shows the step out of Done.
    /// </summary>
    public enum LoadStep
    {
        None = 0,
        CreateManagers = 1,
        OpenStorage = 2,
        LoadData = 3,
        LoadProfile = 4,
        InitialiseManagers = 5,
        PCubedInit = 6,
        ConnectToRemoteConfig = 7,
        InitialisePlatformServices = 8,
        StartUpdating = 9,
        Done = 14,
    }

    /// <summary>
    /// Seconds the start waits for PCubed to come online and the sign-in before going on offline.
    /// </summary>
    private const float PCUBED_CONNECT_TIMEOUT = 10f;

    /// <summary>
    /// Seconds a reconnect waits for the app server.
    /// </summary>
    private const float RECONNECT_TIMEOUT = 10f;

    /// <summary>
    /// How deep blank placeholders are built for the scene objects that managers refer to.
    /// </summary>
    private const int PLACEHOLDER_DEPTH = 6;

    private static App s_instance;

    /// <summary>
    /// The components of the prefabs that a field declares by a base type or as a bare GameObject,
    /// and of scene objects that hold another component beside the declared one (the player's own
    /// leaderboard row shows the name the player taps to change; the top bar's wallets and its offer
    /// icons), by owner and field.
    /// </summary>
    private static readonly Dictionary<string, Type[]> s_prefabKinds = new Dictionary<string, Type[]>
    {
        { "PresentFactory.m_courierPresentTemplate", new[] { typeof(BasicCourierPresent) } },
        { "PresentFactory.m_iviCourierPresentTemplate", new[] { typeof(IVIPresent) } },
        { "RaidManager.m_attackerTemplate", new[] { typeof(RaidAttacker) } },
        { "RaidManager.m_defenderTemplate", new[] { typeof(RaidDefender) } },
        { "RaidManager.m_trapTemplate", new[] { typeof(RaidTrap) } },
        { "RaidManager.m_projectileTemplate", new[] { typeof(RaidProjectile) } },
        { "LanguageSelectionPopup.m_languageTemplate", new[] { typeof(RectTransform), typeof(LanguageToggle) } },
        { "LanguageSelectionPopup.m_container", new[] { typeof(RectTransform), typeof(VerticalLayoutGroup) } },
        { "MonsterCollectionDungeon.m_monsterCardTemplate", new[] { typeof(RectTransform), typeof(MonsterCollectionCell) } },
        { "MonsterCollectionDungeon.m_trapCardTemplate", new[] { typeof(RectTransform), typeof(TrapCollectionCell) } },
        { "MonsterCollectionDungeon.m_spellCardTemplate", new[] { typeof(RectTransform), typeof(SpellCardCollectionCell) } },
        { "LeaderboardPopulator.m_localEntry", new[] { typeof(LocalLeaderboardEntryPopulator), typeof(PVPPlayerNamePopulator) } },
        { "TopBar.m_walletContainer", new[] { typeof(RectTransform), typeof(WalletWatcher) } },
        { "TopBar.m_limitedTimeOfferContainer", new[] { typeof(RectTransform), typeof(LimitedTimeOfferDisplaySpawner) } },
        { "LimitedTimeOfferDisplaySpawner.m_defaultIconVisualsTemplate", new[] { typeof(RectTransform), typeof(LimitedTimeOfferDisplayVisuals) } },
        { "ChestInfoPopup.m_chestPurchaseLimit", new[] { typeof(RectTransform), typeof(GachaLimitPopulator) } },
    };

    /// <summary>
    /// The scene objects' serialized arrays of components that the scene fills, by owner and field,
    /// with their length: the tap damage visual shows one of its images for each tap; the PvP attack
    /// screen shows the opponent's level emblem and a portrait for each raider and spell card of the
    /// party (five raiders and three cards, as the picker's decks hold); the matchmaking, the hub, the
    /// player's level details and the defence results show the players' level emblems; a leaderboard
    /// row an emblem and a logo and flag per faction; the collection's location panels a banner each;
    /// the courier's popup names its two choices; a language row shows its language's name; a store
    /// item shows its price; the gem conversions their gem price; the collection's tabs a badge each.
    /// </summary>
    private static readonly Dictionary<string, int> s_sceneArrays = new Dictionary<string, int>
    {
        { "TapDamageAnimator.m_images", 1 },
        { "PVPRaidUI.m_emblems", 1 },
        { "LanguageToggle.m_languageNames", 1 },
        { "ConvertGemsToGoldPopup.m_premiumTexts", 1 },
        { "ConvertGemsToKeysPopup.m_premiumTexts", 1 },
        { "MonsterCollectionDungeonBanner.m_dungeonBanners", CharacterSortUtility.LOCATIONS.Length },
        { "PlayerLevelDetailsPopulator.m_levelEmblems", 1 },
        { "PVPResultPlayerPopulator.m_levelEmblems", 1 },
        { "CourierSpellMenu.m_choiceTexts", 2 },
        { "PVPRaidUI.m_raiderQueue", 5 },
        { "PVPRaidUI.m_spellCardQueue", 3 },
        { "RaiderPicker.m_slots", 5 },
        { "RaiderPicker.m_spellCardSlots", 3 },
        { "PVPMatchmakingPopup.m_levelEmblems", 1 },
        { "LeaderboardEntryPopulator.m_powerLevelEmblems", 1 },
        { "LeaderboardEntryPopulator.m_factionLogos", 4 },
        { "LeaderboardEntryPopulator.m_factionFlags", 4 },
        { "StoreItemText.m_costText", 1 },
        { "MonsterCollectionPopup.m_monsterTabBadges", 1 },
        { "MonsterCollectionPopup.m_spellCardTabBadges", 1 },
        { "MonsterCollectionPopup.m_trapTabBadges", 1 },
    };

    /// <summary>
    /// The clips of the game scene's blank animated parts, by part: the slide between locations plays
    /// its first half (the location changes at its end), then its second (the slide hides).
    /// </summary>
    private static readonly Dictionary<string, BlankClip[]> s_sceneClips = new Dictionary<string, BlankClip[]>
    {
        { "EnvironmentTransition", new[]
            {
                CompletingClip("Left01", "Left02"), CompletingClip("Left02"), CompletingClip("Right01", "Right02"), CompletingClip("Right02"),
            }
        },
    };

    /// <summary>
    /// The game scene's parts that follow a game area, as the scene holds them: the object, its area,
    /// the components, the child a hider shows or the parameter an animator's bool is, and the handler
    /// its button calls: the bottom bar's section buttons and the wheel's button (disabled while their
    /// area is locked, a call to action while it is one; the Monsters and PVP ones with their badges),
    /// the missions and free chest buttons (hidden while locked), the multibuy button's hit area, the
    /// settings button's inbox badge and the location arrows.
    /// </summary>
    private static readonly (string Path, GameAreas Area, Type[] Components, string Value, string Handler)[] s_gameAreaParts =
    {
        ("m_bottombar/m_contentParent/CEO", GameAreas.Prestige, new[] { typeof(Button), typeof(GameAreaButton), typeof(GameAreaCTAAnimBool) }, "CTA", "OnPrestigeClicked"),
        ("m_bottombar/m_contentParent/Monsters", GameAreas.MonsterCollection, new[] { typeof(Button), typeof(GameAreaButton), typeof(GameAreaCTAAnimBool), typeof(BadgeUI), typeof(MonsterCollectionBadging) }, "CTA", "OnMonstersClicked"),
        ("m_bottombar/m_contentParent/Store", GameAreas.IAPStore, new[] { typeof(Button), typeof(GameAreaButton), typeof(GameAreaCTAAnimBool) }, "CTA", "OnStoreClicked"),
        ("m_bottombar/m_contentParent/PVP", GameAreas.PvPRaids, new[] { typeof(Button), typeof(GameAreaButton), typeof(GameAreaCTAAnimBool), typeof(BadgeUI), typeof(PVPBadging) }, "CTA", "OnRaidsClicked"),
        ("m_topbar/m_superChargerDisplay/m_button", GameAreas.IVIWheel, new[] { typeof(GameAreaButton) }, null, "OnSuperChargerClicked"),
        ("MissionButton", GameAreas.Missions, new[] { typeof(GameAreaHider) }, "m_button", "OnMissionButtonClicked"),
        ("FreeChestPopulator", GameAreas.FreeChest, new[] { typeof(GameAreaHider) }, "m_collectButton", "_Open"),
        ("MultiplierButton/m_hitArea", GameAreas.Multibuy, new[] { typeof(GameAreaEnabledHitArea) }, null, null),
        ("m_topbar/m_settingsButton", GameAreas.Inbox, new[] { typeof(BadgeUI), typeof(GameAreaBadge) }, null, null),
        ("m_topbar/m_navigationBar", GameAreas.LocationNavigation, new[] { typeof(GameAreaAnimBool) }, "Show", null),
    };

    /// <summary>
    /// The bottom bar's buttons that follow no area, as the scene binds them: the tap that leads back to
    /// the dungeon (the multibuy button has none of its own) and each button's own press.
    /// </summary>
    private static readonly (string Name, string Clicked, string Pressed)[] s_bottomBarDungeonButtons =
    {
        ("Dungeon", "OnDungeonClicked", "OnDungeonPressed"),
        ("GoToRaid", "OnDungeonClicked", "OnDungeonGoToRaidPressed"),
        ("Multibuy", null, "OnDungeonMultibuyPressed"),
    };

    private readonly Dictionary<Type, MonoBehaviour> m_managers = new Dictionary<Type, MonoBehaviour>();
    private readonly List<MonoBehaviour> m_managerList = new List<MonoBehaviour>();
    private Transform m_templates;
    private Transform m_scene;

    public static LoadStep CurrentLoadStep { get; private set; }
    public static bool HasInitialized { get { return CurrentLoadStep == LoadStep.Done; } }
    public static long LoadedPCubedID { get; private set; }

    public static T Get<T>() where T : MonoBehaviour
    {
        return ManagerCollection.Get<T>();
    }

    public T GetManager<T>() where T : MonoBehaviour
    {
        MonoBehaviour manager;
        m_managers.TryGetValue(typeof(T), out manager);
        return manager as T;
    }

    /// <summary>
    /// Keeps LoadedPCubedID in step with the PCubed user saved by the last login.
    /// </summary>
    public static void SetPCubedIdTracker()
    {
        LoadedPCubedID = AppServer.PCubedLoginRequest.LoadPCubedId(AppServer.PCubedLoginRequest.PCubedIDSource.KVS);
    }

    /// <summary>
    /// Connects again and logs in to both servers; yields until the app server is connected or the
    /// wait runs out.
    /// </summary>
    public static IEnumerator AttemptReconnect()
    {
        OnlineServiceManager online = ManagerCollection.Get<OnlineServiceManager>();
        online.ForceNewLogin();

        float endTime = Time.realtimeSinceStartup + RECONNECT_TIMEOUT;
        while (!online.IsDedicatedServerConnected() && Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
    }

    private void Awake()
    {
        s_instance = this;
        CurrentLoadStep = LoadStep.None;
        DontDestroyOnLoad(gameObject);
        ManagerCollection.SetCollection(this);
        CreateManagers();
        CurrentLoadStep = LoadStep.CreateManagers;
    }

    private IEnumerator Start()
    {
        // Up to the online connection the steps run before any manager's first Update.
        KeyValueStorage storage = KeyValueStorage.Instance;
        SetPCubedIdTracker();
        // The session starts as the game boots (its count, play time and cohort kept in the save).
        GetManager<SessionTracking>().Boot();
        CurrentLoadStep = LoadStep.OpenStorage;

        DataManager dataManager = GetManager<DataManager>();
        Profile profile = GetManager<Profile>();
        UpdatableManager updatableManager = GetManager<UpdatableManager>();
        foreach (MonoBehaviour manager in m_managerList)
        {
            if (manager is IDataLoadable) dataManager.Register((IDataLoadable)manager);
            if (manager is IProfileDelegate) profile.Register((IProfileDelegate)manager);
            if (manager is IUpdatable) updatableManager.Register((IUpdatable)manager);
        }
        dataManager.LoadData(new ResourceDataLoader());
        BuildRoomTemplates();
        BuildCharacterVisuals();
        BuildOfferVisuals();
        CurrentLoadStep = LoadStep.LoadData;

        // The game-wide managers are set up before the profile loads into them; the views of the
        // game scene (the dungeon and the screens) wake and set up after, on the loaded state.
        foreach (MonoBehaviour manager in m_managerList)
        {
            if (manager is IInitialised && !IsView(manager))
            {
                ((IInitialised)manager).Initialise();
            }
        }
        profile.Load();
        CurrentLoadStep = LoadStep.LoadProfile;

        m_scene.gameObject.SetActive(true);
        foreach (MonoBehaviour manager in m_managerList)
        {
            if (manager is IInitialised && IsView(manager))
            {
                ((IInitialised)manager).Initialise();
            }
        }
        // The loading screen shows over the rest of the load, from as soon as the scene manager is set up.
        SceneTransitionManager sceneTransitionManager = GetManager<SceneTransitionManager>();
        sceneTransitionManager.ChangeToScreen(SceneTransitionManager.ScreenType.Loading);
        // The HUD's multibuy button (how many counts a room's purchase button buys) reads the
        // dungeon's context, so it wakes once the dungeon is set up.
        GameObject multibuy = new GameObject("MultiplierButton");
        multibuy.SetActive(false);
        multibuy.transform.SetParent(m_scene, false);
        JoinReferences(multibuy.AddComponent<MultiplierButton>(), 1);
        multibuy.SetActive(true);
        // The game scene's parts that no manager refers to: the missions button, the free chest's
        // button, and the slide between locations, whose two halves report their ends.
        PlaceInScene("MissionButton", typeof(MissionButton));
        PlaceInScene("FreeChestPopulator", typeof(FreeChestPopulator));
        PlaceInScene("EnvironmentTransition", typeof(EnvironmentTransitionAnimator));
        // The debug overlay, whose trigger shows its buttons and the debug menu.
        GameObject debugOverlay = PlaceInScene("DebugMenuOverlay", typeof(RectTransform), typeof(DebugMenuOverlay));
        DebugMenuTrigger debugTrigger = (DebugMenuTrigger)GetField(debugOverlay.GetComponent<DebugMenuOverlay>(), "m_menuTrigger");
        ((List<GameObject>)GetField(debugTrigger, "m_containers")).Add(Add(debugOverlay, "Buttons", typeof(RectTransform)));
        foreach (var part in s_gameAreaParts)
        {
            JoinGameAreaPart(part.Path, part.Area, part.Components, part.Value, part.Handler);
        }
        foreach (var button in s_bottomBarDungeonButtons)
        {
            GameObject part = m_scene.Find("m_bottombar/m_contentParent/" + button.Name).gameObject;
            part.AddComponent<DKCButton>();
            BindButton(part, button.Clicked, button.Pressed);
        }
        CurrentLoadStep = LoadStep.InitialiseManagers;

        OnlineServiceManager online = GetManager<OnlineServiceManager>();
        online.ConnectToPCubed();
        CurrentLoadStep = LoadStep.PCubedInit;

        // Waits for the sign-in to both servers, which runs on the frame loop once PCubed is ready.
        float endTime = Time.realtimeSinceStartup + PCUBED_CONNECT_TIMEOUT;
        while ((online.State == OnlineServiceManager.OnlineState.GoingOnline || (online.IsPCubedConnected() && !online.IsDedicatedServerConnected()))
            && Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }
        // The remote config: the server's latest when PCubed is online, else the one the last start cached.
        RemoteConfigManager remoteConfig = online.RemoteConfigManager;
        yield return StartCoroutine(online.IsPCubedConnected() ? remoteConfig.UpdateRemoteConfig(false) : remoteConfig.GetCachedPayloads());
        CurrentLoadStep = LoadStep.ConnectToRemoteConfig;
        yield return null;

        // The game screen opens over the start (once the loading screen has loaded), so that the popups
        // of the steps below open on it.
        yield return new WaitWhile(() => sceneTransitionManager.IsLoadInProgress);
        string loadingScreen = sceneTransitionManager.CurrentScreenName;
        sceneTransitionManager.ChangeToScreen(SceneTransitionManager.ScreenType.Game);
        yield return new WaitWhile(() => sceneTransitionManager.IsLoadInProgress);
        // On it the player is in the dungeon, as the bottom bar's Dungeon button puts them: its music plays.
        sceneTransitionManager.EnterDungeon();

        CurrentLoadStep = LoadStep.InitialisePlatformServices;
        // Play Games and cloud save start only where Google Play Games services are found on the
        // device: the player signs in, then cloud save loads their saved game; a cloud copy ahead of
        // this device's is offered, and the game goes on once the player has chosen.
        if (GetManager<RestrictionsManager>().IsGooglePlayGamesServicesAvailable)
        {
            PlatformServices platformServices = MelriLor.Core.Singleton<PlatformServices>.Instance;
            platformServices.Initialise();
            bool answered = false;
            platformServices.Authenticate(true, signedIn => answered = true);
            yield return new WaitUntil(() => answered);
        }
        yield return StartCoroutine(GetManager<DKCCloudSaveHelper>().Initialise());
        yield return new WaitWhile(() => MelriLor.CloudSave.CloudSaveManager.HasInstance && MelriLor.CloudSave.CloudSaveManager.Platform.IsResolvingConflict);

        updatableManager.StartUpdating();
        CurrentLoadStep = LoadStep.StartUpdating;
        yield return null;

        // The intro sequence (the tutorial among it) runs on the game screen.
        GetManager<IntroPopupManager>().OnGameStart();

        CurrentLoadStep = LoadStep.Done;
        // The loading screen gives way to the game.
        sceneTransitionManager.UnloadScreen(loadingScreen);
        GetManager<SessionTracking>().BootFinished();
        Debug.Log("App: started");
    }

    private void OnApplicationQuit()
    {
        GetManager<Profile>().SaveAll();
        KeyValueStorage.Flush();
    }

    /// <summary>
    /// Builds the managers under an inactive parent, joins the references that the scene would
    /// hold between them, then wakes them together so that each Awake finds the others.
    /// </summary>
    private void CreateManagers()
    {
        m_templates = new GameObject("Templates").transform;
        m_templates.gameObject.SetActive(false);
        m_templates.SetParent(transform, false);
        m_scene = new GameObject("Scene").transform;
        m_scene.gameObject.SetActive(false);
        m_scene.SetParent(transform, false);
        // The scene's input module: InputManager blocks input through EventSystem.current.
        Add(gameObject, "EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        GameObject root = new GameObject("Managers");
        root.SetActive(false);
        root.transform.SetParent(transform, false);

        GameObject online = Add(root, "Online", typeof(OnlineServiceManager), typeof(RemoteConfigManager), typeof(OnlineServiceRefresher));
        // The store's config and messaging read the PCubedManager on their own object (RequireComponent).
        Add(online, "PCubed", typeof(PCubedManager), typeof(MelriLor.Store.ProductCatalogueConfig), typeof(MelriLor.Store.StoreMessaging));
        Add(online, "AppServer", typeof(ServerManager), typeof(RequestErrorHandler), typeof(ResponseHandler));
        Type[] managers =
        {
            typeof(Profile), typeof(DataManager), typeof(UpdatableManager), typeof(TimeManager), typeof(Tracking), typeof(Cameras),
            typeof(SessionTracking), typeof(GameAreaManager), typeof(MelriLor.Store.StoreManager),
            typeof(SceneTransitionManager), typeof(UserInterfaceManager), typeof(TutorialManager), typeof(InputManager),
            typeof(IntroPopupManager), typeof(BackButtonManager),
            typeof(AudioManager), typeof(SoundManager), typeof(MusicManager), typeof(GameSceneInitialiser),
            typeof(RemoteSettingsManager), typeof(RestrictionsManager), typeof(DatabaseManager), typeof(MiscValuesManager),
            typeof(CurrencyGeneratorManager), typeof(TapDamageManager), typeof(PrestigeManager), typeof(TrophyManager),
            // Data loads in this order: the defence setups index the defender and trap lists, so they come after.
            typeof(SuperChargerManager), typeof(CharacterManager), typeof(CharacterAssignmentManager), typeof(CharacterEffectManager),
            typeof(TrapManager), typeof(DefenseSetupManager), typeof(SpellCardManager), typeof(PetManager), typeof(ArtifactManager),
            typeof(RaidManager), typeof(AuditManager), typeof(RaidChestManager), typeof(PVPAttackRaidManager),
            typeof(LeaderboardEventManager), typeof(LeaderboardManager), typeof(EnergyManager), typeof(StarManager),
            typeof(FactionsManager), typeof(SchoolRankManager), typeof(RewardManager), typeof(ChestRewardManager),
            typeof(FreeChestManager), typeof(DailyLoginManager), typeof(MissionManager), typeof(PlayerLevel),
            typeof(FomoStoreManager), typeof(AchievementManager), typeof(PurchaseManager), typeof(ChestCapManager),
            typeof(LimitedTimeOfferManager), typeof(SubscriptionManager), typeof(MonthlyCardManager), typeof(MonthlyGemCardManager),
            typeof(InvestorManager), typeof(AdvertisingManager), typeof(AppStorePurchaseManager), typeof(InboxManager), typeof(ClientMessagingManager), typeof(NotificationsManager),
            typeof(EnableNotificationsTrigger), typeof(RateGameTrigger), typeof(DKCShareManager), typeof(DKCCloudSaveHelper),
            typeof(LifetimeStats), typeof(SessionStats), typeof(SecurityScoreManager), typeof(CreditsManager),
            typeof(CharacterSoundManager),
            typeof(CollectionSoundManager), typeof(SpellVisualsManager), typeof(CollectableVisualsManager), typeof(PoolManager),
            typeof(FullScreenDarkenator),
        };
        foreach (Type type in managers)
        {
            Add(root, type.Name, type);
        }
        Add(root, "Chests", typeof(ChestManager), typeof(ChestVisualsDatabase));
        // The scene's analytics object; the provider assets it lists are in Scene/Analytics.
        Add(root, "Analytics", typeof(MelriLor.Analytics.Analytics));
        BuildDungeon(root);
        Add(root, "Advertising", typeof(MelriLor.Advertising.Advertising));
        Add(root, "DamageNumbers", typeof(DamageNumberUI.DamageNumbersManager), typeof(DamageNumberUI.DamageNumberPool));
        Add(root, "Presents", typeof(PresentManager), typeof(PresentFactory), typeof(PresentPool));
        // The scene's retry popup, which a retryable server request (a daily login refresh...) shows when it fails.
        Add(root, "RequestFailedPopup", typeof(RequestFailedPopup));

        foreach (MonoBehaviour component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            m_managers[component.GetType()] = component;
            m_managerList.Add(component);
        }
        foreach (MonoBehaviour component in m_managerList)
        {
            JoinReferences(component, 0);
            // The values the scene sets on a manager (the popup scenes it knows by name...) are in Scene/<its type>.
            TextAsset sceneValues = Resources.Load<TextAsset>("Scene/" + component.GetType().Name);
            if (sceneValues != null)
            {
                JsonUtility.FromJsonOverwrite(sceneValues.text, component);
            }
        }
        // The game scene's initialiser sets up the scene objects it lists: the music controller.
        MusicController musicController = (MusicController)GetField(GetManager<MusicManager>(), "m_musicController");
        ((List<GameObject>)GetField(GetManager<GameSceneInitialiser>(), "m_objectsToInitialise")).Add(musicController.gameObject);
        foreach (CourierPresent courier in m_templates.GetComponentsInChildren<CourierPresent>(true))
        {
            BuildCourierBox(courier);
        }
        // The ad providers that the scene's Advertising object lists for this platform: ironSource.
        var adProviders = new MelriLor.Advertising.SinglePlatformCollection_Providers { TargetPlatform = UnityEngine.Application.platform };
        adProviders.CollectionElements.Add(ScriptableObject.CreateInstance<MelriLor.Advertising.IronSourceProvider>());
        GetManager<MelriLor.Advertising.Advertising>().ProviderCollection = new MelriLor.Advertising.PlatformSpecificCollection_Providers();
        GetManager<MelriLor.Advertising.Advertising>().ProviderCollection.AllPlatformCollections.Add(adProviders);
        // The share cards' title and message, as their prefabs hold them.
        foreach (ShareObject share in m_templates.GetComponentsInChildren<ShareObject>(true))
        {
            SetField(share, "m_titleKey", "SHARE_TITLE");
            SetField(share, "m_messageKeys", new[] { "SHARE_MESSAGE" });
        }
        RegisterPopupScenes();
        root.SetActive(true);
    }

    /// <summary>
    /// The dungeon view: the environment under its scroll view, camera scroll and swipe input (a tap
    /// on a raider holds the swipe off), whose swipe across the scroll view moves between locations.
    /// </summary>
    private void BuildDungeon(GameObject root)
    {
        GameObject dungeon = Add(root, "Dungeon", typeof(SproingyScrollRect), typeof(CameraScroll), typeof(SwipeController), typeof(SwipeGesture));
        GameObject environment = Add(dungeon, "Environment", typeof(EnvironmentManager), typeof(EnvironmentConstructor));
        Add(environment, "Rooms", typeof(RoomCollection));
    }

    /// <summary>
    /// The room templates the environment builds a floor from, one per room of a location, once the
    /// data says how many there are.
    /// </summary>
    private void BuildRoomTemplates()
    {
        EnvironmentData data = GetManager<EnvironmentConstructor>().EnvironmentData;
        data.BaseRoomTemplate = Template("Room", typeof(RectTransform), typeof(Canvas), typeof(RoomUI));
        Add(data.BaseRoomTemplate, "2D/RoomUI", typeof(RectTransform));
        Add(data.BaseRoomTemplate, "2D/PVPReward", typeof(Animator));
        Add(data.BaseRoomTemplate, "2D/RoomHitArea", typeof(HitArea));
        Add(data.BaseRoomTemplate, "3D/Content", typeof(Animator), typeof(AudioProducer));
        foreach (MonoBehaviour component in data.BaseRoomTemplate.GetComponentsInChildren<MonoBehaviour>(true))
        {
            JoinReferences(component, 1);
        }
        data.PurchasedTemplate = Template("Purchased", typeof(RectTransform), typeof(RoomUIPurchasedState));
        // The defender panel's spell icon, shown while the defender's spell is charged, casts it when tapped.
        GameObject spellIcon = (GameObject)GetField(data.PurchasedTemplate.GetComponentInChildren<SpellButton>(true), "m_spellIconContainer");
        spellIcon.AddComponent<Button>();
        spellIcon.AddComponent<BoundButton>().Handler = "OnCastSpell";
        data.UnPurchasedTemplate = Template("Unpurchased", typeof(RectTransform), typeof(RoomUIUnpurchasedState));
        data.RaidLocatorsTemplate = Template("RaidLocators", typeof(RaidLocators));
        LayOutRaidLocators(data.RaidLocatorsTemplate.GetComponent<RaidLocators>());
        data.RoomSeperatorTemplate = Template("Separator", typeof(RectTransform), typeof(Image));
        data.RoomDarkenatorTemplate = Template("Darkenator", typeof(EnvironmentDarkenator));
        int rooms = GetManager<CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
        data.Rooms = new RoomData[rooms];
        for (int i = 0; i < rooms; ++i)
        {
            data.Rooms[i] = new RoomData
            {
                RoomTemplate = Template("RoomArt"),
                FacadeTemplate = Template("Facade", typeof(RectTransform)),
                UnpurchasedRoomTepmlate = Template("UnpurchasedArt"),
            };
        }
        int locations = GetManager<CurrencyGeneratorManager>().MaxGeneratorGroups;
        data.Locations = new LocationData[locations];
        for (int i = 0; i < locations; ++i)
        {
            data.Locations[i] = new LocationData { TopEnvironmentTemplate = Template("TopEnvironment") };
        }
    }

    /// <summary>
    /// A room's raid markers as the room prefab places them: raiders walk from the start (x -5) to the
    /// end (x 5), the defender stands at x 4, and three attack slots per range band lie before it,
    /// the melee band nearest.
    /// </summary>
    private static void LayOutRaidLocators(RaidLocators locators)
    {
        locators.StartLocator.localPosition = new Vector3(-5f, 0f, 0f);
        locators.EndLocator.localPosition = new Vector3(5f, 0f, 0f);
        locators.DefenderLocator.localPosition = new Vector3(4f, 0f, 0f);
        var slots = (List<Transform>)typeof(RaidLocators).GetField("m_raiderLocators", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(locators);
        for (int i = 0; i < 9; ++i)
        {
            Transform slot = Add(locators.gameObject, "RaiderSlot" + i).transform;
            slot.localPosition = new Vector3(3f - (i / 3) * 2f - (i % 3) * 0.5f, 0f, 0f);
            slots.Add(slot);
        }
    }

    /// <summary>
    /// The visual prefab that every character's visual definition names: blank art with the parts
    /// the raid drives (animator and its controller, visual components, animation events, sounds,
    /// locators).
    /// </summary>
    private void BuildCharacterVisuals()
    {
        GameObject visual = Add(m_templates.gameObject, "CharacterVisual", typeof(Animator), typeof(BlankCharacterController),
            typeof(CharacterVisualComponents), typeof(CharacterAnimEvent), typeof(RaidCharacterSoundController), typeof(CharacterLocators));
        JoinReferences(visual.GetComponent<CharacterLocators>(), 1);
        // The art's sprites, layered by the depth of the object that holds the visual.
        Add(visual, "Sprites", typeof(CharacterSpriteOffsetter));
        FieldInfo prefab = typeof(ACollectableVisualDefinition).GetField("m_prefabResource", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo loaded = typeof(ResourcesObject).GetField("m_loadedObject", BindingFlags.Instance | BindingFlags.NonPublic);
        CharacterManager characters = GetManager<CharacterManager>();
        foreach (CharacterDefinition definition in characters.CharacterDatabase.Definitions)
        {
            loaded.SetValue(prefab.GetValue(characters.FindVisualsFromDefinition(definition)), visual);
        }
        // The traps' visual prefab: blank art with the parts a raid gives a trap that has none; its
        // triggered clip sends the damage event, as the characters' attack does.
        GameObject trapVisual = Add(m_templates.gameObject, "TrapVisual", typeof(Animator), typeof(CharacterVisualComponents), typeof(RaidCharacterSoundController),
            typeof(TrapAnimEvent), typeof(BlankAnimatorController));
        trapVisual.GetComponent<BlankAnimatorController>().Clips = new[] { new BlankClip("Triggered", "DealDamage") { Length = 0.25f } };
        Add(trapVisual, "Sprites", typeof(CharacterSpriteOffsetter));
        foreach (Trap trap in GetManager<TrapManager>().Traps)
        {
            loaded.SetValue(prefab.GetValue(trap.Visuals), trapVisual);
        }
    }

    /// <summary>
    /// The offers' visual prefabs (the offer popup's, the store's offer section): each a template of
    /// its prefab's components with the parts that their references name, as the prefab holds them.
    /// </summary>
    private void BuildOfferVisuals()
    {
        FieldInfo loaded = typeof(ResourcesObject).GetField("m_loadedObject", BindingFlags.Instance | BindingFlags.NonPublic);
        FieldInfo prefab = typeof(OfferVisualDefinition).GetField("m_prefabResource", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (OfferVisualDefinition definition in Resources.Load<OfferVisualCollection>(OfferVisualCollection.ResourcesDataFile).Definitions)
        {
            GameObject asset = definition.Template;
            GameObject template = Instantiate(asset, m_templates);
            template.name = asset.name;
            foreach (MonoBehaviour component in template.GetComponents<MonoBehaviour>())
            {
                JoinReferences(component, 1);
            }
            loaded.SetValue(prefab.GetValue(definition), template);
        }
    }

    /// <summary>
    /// The animator controller of the blank character art: it has the parameters the game's character
    /// controllers have, and its attack state sends the clip's animation events to the visual as the
    /// engine does, the hit and then the clip's end.
    /// </summary>
    private sealed class BlankCharacterController : MonoBehaviour
    {
        private static readonly string[] s_parameters = { "Death", "Attack", "Hurt", "Walk", "Idle", "Special", "HitFlash", "Victory" };
        private Animator m_animator;

        private void Awake()
        {
            m_animator = GetComponent<Animator>();
            foreach (string parameter in s_parameters)
            {
                m_animator.ResetTrigger(parameter);
            }
        }

        private void LateUpdate()
        {
            if (m_animator.GetBool("Attack"))
            {
                m_animator.ResetTrigger("Attack");
                SendMessage("DealDamage");
                SendMessage("OnAttackCompleted");
            }
        }
    }

    /// <summary>
    /// A courier's box: the courier's own animator drops it when tapped, and the drop's clip asks the
    /// courier for the reward and hides the crate; the burst that shows the reward (for a second, over
    /// the delay before a video courier's offer opens) ends in the idle state that the courier waits on.
    /// </summary>
    private static void BuildCourierBox(CourierPresent courier)
    {
        Destroy(((Animator)GetField(courier, "m_boxAnimator")).gameObject);
        SetField(courier, "m_boxAnimator", courier.gameObject.AddComponent<Animator>());
        courier.gameObject.AddComponent<BlankAnimatorController>().Clips = new[] { new BlankClip("Tapped", "BoxDropGiveReward", "BoxDropAnimFinished") };
        Animator burst = (Animator)GetField(courier, "m_burstAnimation");
        burst.gameObject.AddComponent<BlankAnimatorController>().Clips = Array.ConvertAll(new[] { "Coins", "Gems", "Chi", "IVI" },
            trigger => new BlankClip(trigger) { Next = "DeliveryBoxBurstIdle", Length = 1f });
    }

    /// <summary>
    /// A clip of blank art: the trigger that enters its state, named as the trigger (none: the state
    /// the controller starts in), the animation events it sends at its end, its length, and the state
    /// that follows it, played as a clip where one is listed under that trigger; the state's behaviour,
    /// where it has one, hears that the state is entered and, at the clip's end, that it is played
    /// through.
    /// </summary>
    private sealed class BlankClip
    {
        public const float LENGTH = 0.5f;
        public readonly string Trigger;
        public readonly string[] Events;
        public StateMachineBehaviour Behaviour;
        public float Length = LENGTH;
        public string Next;

        public BlankClip(string trigger, params string[] events)
        {
            Trigger = trigger;
            Events = events;
        }
    }

    /// <summary>
    /// The animator controller of blank art that the game's logic waits on: a clip whose trigger is
    /// set on the animator plays for its length and then sends its events to the animator's
    /// object, as the engine does; the starting clip plays each time the object wakes, and the
    /// controller has a parameter for each clip's trigger.
    /// </summary>
    private sealed class BlankAnimatorController : MonoBehaviour
    {
        public BlankClip[] Clips = new BlankClip[0];
        private Animator m_animator;
        private BlankClip m_playing;
        private float m_time;

        private void OnEnable()
        {
            m_animator = GetComponent<Animator>();
            foreach (BlankClip clip in Clips)
            {
                if (clip.Trigger != "" && !CharacterAnimator.HasParameter(m_animator, Animator.StringToHash(clip.Trigger)))
                {
                    m_animator.ResetTrigger(clip.Trigger);
                }
            }
            Play(Array.Find(Clips, clip => clip.Trigger == ""));
        }

        private void Play(BlankClip clip)
        {
            m_playing = clip;
            m_time = 0f;
            if (clip != null && clip.Trigger != "")
            {
                m_animator.Play(clip.Trigger);
            }
            if (clip != null && clip.Behaviour != null)
            {
                clip.Behaviour.OnStateEnter(m_animator, m_animator.GetCurrentAnimatorStateInfo(0), 0);
            }
        }

        private void Update()
        {
            foreach (BlankClip clip in Clips)
            {
                if (clip.Trigger != "" && m_animator.GetBool(clip.Trigger))
                {
                    m_animator.ResetTrigger(clip.Trigger);
                    Play(clip);
                }
            }
            m_time += Time.deltaTime;
            if (m_playing != null && m_time >= m_playing.Length)
            {
                BlankClip ended = m_playing;
                m_playing = null;
                if (ended.Behaviour != null)
                {
                    ended.Behaviour.OnStateUpdate(m_animator, m_animator.GetCurrentAnimatorStateInfo(0), 0);
                }
                foreach (string animationEvent in ended.Events)
                {
                    SendMessage(animationEvent);
                }
                if (ended.Next != null)
                {
                    m_animator.Play(ended.Next);
                    Play(Array.Find(Clips, clip => clip.Trigger == ended.Next));
                }
            }
        }
    }

    /// <summary>
    /// A prefab's button bound to the handler on a component of its parent, as the prefab binds it:
    /// each copy binds its own Button's onClick as it wakes, so it calls its own copy's handler.
    /// </summary>
    private sealed class BoundButton : MonoBehaviour
    {
        public string Handler;

        private void Awake()
        {
            BindClick(GetComponent<Button>(), Handler);
        }
    }

    /// <summary>
    /// A blank template (a prefab) with the given components, kept under an inactive parent.
    /// </summary>
    private GameObject Template(string name, params Type[] components)
    {
        GameObject template = Add(m_templates.gameObject, name, components);
        foreach (MonoBehaviour component in template.GetComponents<MonoBehaviour>())
        {
            JoinReferences(component, 1);
        }
        return template;
    }

    /// <summary>
    /// A part of the game scene with the components, its references joined before it wakes; its
    /// animator's blank controller plays the clips that s_sceneClips lists for the part.
    /// </summary>
    private GameObject PlaceInScene(string name, params Type[] components)
    {
        GameObject part = Add(m_scene.gameObject, name);
        part.SetActive(false);
        foreach (Type type in components)
        {
            part.AddComponent(type);
        }
        foreach (MonoBehaviour component in part.GetComponents<MonoBehaviour>())
        {
            JoinReferences(component, 1);
        }
        BlankClip[] clips;
        if (s_sceneClips.TryGetValue(name, out clips))
        {
            part.GetComponentInChildren<Animator>(true).gameObject.AddComponent<BlankAnimatorController>().Clips = clips;
        }
        part.SetActive(true);
        return part;
    }

    /// <summary>
    /// A part of s_gameAreaParts: its components join the object, set to its area before they wake, and
    /// its button (the object, or the child a hider shows) calls its handler.
    /// </summary>
    private void JoinGameAreaPart(string path, GameAreas area, Type[] components, string value, string handler)
    {
        GameObject part = m_scene.Find(path).gameObject;
        GameObject button = part;
        bool labelled = part.GetComponent<DKCButton>() != null;
        part.SetActive(false);
        foreach (Type type in components)
        {
            Component component = part.GetComponent(type) ?? part.AddComponent(type);
            if (component is GameAreaComponent)
            {
                SetField(component, "m_gameArea", area);
            }
            if (component is GameAreaHider)
            {
                button = part.transform.Find(value).gameObject;
                SetField(component, "m_target", button);
            }
            if (component is GameAreaAnimBool || component is GameAreaCTAAnimBool)
            {
                SetField(component, component is GameAreaAnimBool ? "m_animFlag" : "m_animParameter", value);
            }
            JoinReferences(component, 1);
        }
        // A bottom bar button's DKCButton, which its GameAreaButton brings, holds its label as a placeholder's does.
        if (!labelled && part.GetComponent<DKCButton>() != null)
        {
            DKCButtonContents(part);
            JoinReferences(part.transform.Find("Label").GetComponent<Text>(), 1);
        }
        if (handler != null)
        {
            BindButton(button, handler);
        }
        part.SetActive(true);
    }

    /// <summary>
    /// The button calls the handler on a component above it, as the scene binds it: its Button's
    /// onClick the handler, and a bottom bar button's press and release (its DKCButton's events) the
    /// On<X>Pressed beside it, or the press handler given (alone, with no handler). The DKCButton's
    /// state goes to that Button, so a Disabled one refuses.
    /// </summary>
    private static void BindButton(GameObject button, string handler, string pressedHandler = null)
    {
        Button clicks = button.GetComponent<Button>() ?? button.AddComponent<Button>();
        pressedHandler = pressedHandler ?? handler.Replace("Clicked", "Pressed");
        MonoBehaviour owner = handler != null ? BindClick(clicks, handler) : HandlerOwner(clicks, pressedHandler);
        DKCButton dkcButton = button.GetComponent<DKCButton>();
        dkcButton.SetActiveSelectable(button);
        Action<bool> pressed = (Action<bool>)Delegate.CreateDelegate(typeof(Action<bool>), owner, pressedHandler, false, false);
        if (pressed != null)
        {
            dkcButton.OnButtonPressed += () => pressed(true);
            dkcButton.OnButtonReleased += () => pressed(false);
        }
    }

    /// <summary>
    /// The Button's onClick calls the handler on its HandlerOwner; that component.
    /// </summary>
    private static MonoBehaviour BindClick(Button clicks, string handler)
    {
        MonoBehaviour owner = HandlerOwner(clicks, handler);
        clicks.onClick.AddListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), owner, handler));
        return owner;
    }

    /// <summary>
    /// The nearest component above the button that has the handler (its parent's, or the bottom bar's
    /// above its content).
    /// </summary>
    private static MonoBehaviour HandlerOwner(Component button, string handler)
    {
        return Array.Find(button.transform.parent.GetComponentsInParent<MonoBehaviour>(true), component => component.GetType().GetMethod(handler) != null);
    }

    /// <summary>
    /// The views of the game scene, set up after the profile has loaded.
    /// </summary>
    private static bool IsView(MonoBehaviour manager)
    {
        return manager is EnvironmentManager || manager is UserInterfaceManager || manager is SceneTransitionManager
            || manager is DamageNumberUI.DamageNumbersManager || manager is FullScreenDarkenator;
    }

    /// <summary>
    /// The object at the path under parent ("2D/RoomUI"), made where missing, with the components.
    /// </summary>
    private static GameObject Add(GameObject parent, string path, params Type[] components)
    {
        GameObject go = parent;
        foreach (string name in path.Split('/'))
        {
            Transform child = go.transform.Find(name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(go.transform, false);
            }
            go = child.gameObject;
        }
        foreach (Type type in components)
        {
            if (go.GetComponent(type) == null)
            {
                go.AddComponent(type);
            }
        }
        return go;
    }

    /// <summary>
    /// Fills each empty serialized field as the scene's references would: a manager with the one
    /// the App built, a config asset with the one ConfigManager has, another data asset with the
    /// one loaded from Data/<its type>, and any other scene object or art with a blank placeholder,
    /// whose own references are filled the same way, a few levels deep.
    /// The placeholders wake with the views, after the profile has loaded; templates stay under an
    /// inactive parent.
    /// </summary>
    private void JoinReferences(Component component, int depth)
    {
        JoinFields(component, component, depth);
    }

    /// <summary>
    /// The serialized fields of target: the component itself, or a serializable class or struct of
    /// the game's that the component holds, whose references the scene fills too.
    /// </summary>
    private void JoinFields(object target, Component component, int depth)
    {
        for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object) && type != typeof(ValueType); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type fieldType = field.FieldType;
                if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsStatic || field.IsInitOnly)
                {
                    continue;
                }
                if (!typeof(UnityEngine.Object).IsAssignableFrom(fieldType))
                {
                    // The engine never leaves a serialized list, array or serializable class empty-handed.
                    if (field.GetValue(target) == null && (fieldType.IsArray || typeof(IList).IsAssignableFrom(fieldType)
                        || (fieldType.IsClass && fieldType.IsSerializable && !fieldType.IsAbstract && fieldType != typeof(string) && fieldType.GetConstructor(Type.EmptyTypes) != null)))
                    {
                        field.SetValue(target, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
                    }
                    object nested = field.GetValue(target);
                    // The scene's texts are set in the blank font asset, which has the stand-in's metrics.
                    FontData fontData = nested as FontData;
                    if (fontData != null && fontData.font == null)
                    {
                        fontData.font = Resources.Load<Font>("Fonts/Blank");
                    }
                    if (nested != null && depth < PLACEHOLDER_DEPTH && fieldType.Assembly == typeof(App).Assembly && fieldType.IsSerializable && !fieldType.IsEnum && !(nested is IEnumerable))
                    {
                        JoinFields(nested, component, depth + 1);
                        field.SetValue(target, nested);
                    }
                    JoinMap(component, nested as IDictionary, depth);
                    JoinArray(target, component, field, depth);
                    continue;
                }
                if ((UnityEngine.Object)field.GetValue(target) != null)
                {
                    continue;
                }
                UnityEngine.Object value = (UnityEngine.Object)FindManager(fieldType, component)
                    ?? MelriLor.Core.ConfigManager.Instance.AllConfigs.Find(config => fieldType.IsInstanceOfType(config));
                if (value == null && typeof(ScriptableObject).IsAssignableFrom(fieldType))
                {
                    // Another data asset the scene refers to is the one the game loads as Data/<its type>.
                    value = Resources.Load("Data/" + fieldType.Name, fieldType);
                }
                Type[] kinds;
                s_prefabKinds.TryGetValue(type.Name + "." + field.Name, out kinds);
                if (value == null && depth < PLACEHOLDER_DEPTH && (kinds != null || !fieldType.IsAbstract))
                {
                    value = Placeholder(component.transform, field.Name, fieldType, kinds, depth);
                }
                if (value != null)
                {
                    field.SetValue(target, value);
                }
                // A popup's close and back buttons close it, as its prefab binds them.
                if (value is Button && component is Popup && (field.Name.EndsWith("CloseButton") || field.Name == "m_backButton"))
                {
                    ((Button)value).onClick.AddListener(((Popup)component)._Close);
                }
            }
        }
    }

    /// <summary>
    /// A scene map from an enum to scene objects or serialized values (the bottom bar's button for each
    /// state, in the bar's content so that it hides with the bar; the chest screen's look for each chest
    /// type) holds a placeholder for each key.
    /// </summary>
    private void JoinMap(Component component, IDictionary map, int depth)
    {
        Type type = map != null ? map.GetType() : null;
        while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
        {
            type = type.BaseType;
        }
        Type value = type != null ? type.GetGenericArguments()[1] : null;
        if (type == null || map.Count > 0 || depth >= PLACEHOLDER_DEPTH || !type.GetGenericArguments()[0].IsEnum
            || !(typeof(UnityEngine.Object).IsAssignableFrom(value) || (value.IsSerializable && value.GetConstructor(Type.EmptyTypes) != null)))
        {
            return;
        }
        Transform parent = component is BottomBar ? (Transform)GetField(component, "m_contentParent") : component.transform;
        foreach (object key in Enum.GetValues(type.GetGenericArguments()[0]))
        {
            if (Convert.ToInt64(key) >= 0)
            {
                map[key] = typeof(UnityEngine.Object).IsAssignableFrom(value) ? Placeholder(parent, key.ToString(), value, null, depth) : Activator.CreateInstance(value);
            }
        }
    }

    /// <summary>
    /// An array of s_sceneArrays holds a placeholder in each of its places.
    /// </summary>
    private void JoinArray(object target, Component component, FieldInfo field, int depth)
    {
        int length;
        Array array = field.GetValue(target) as Array;
        if (!s_sceneArrays.TryGetValue(field.DeclaringType.Name + "." + field.Name, out length) || array.Length > 0)
        {
            return;
        }
        array = Array.CreateInstance(field.FieldType.GetElementType(), length);
        for (int i = 0; i < length; ++i)
        {
            array.SetValue(Placeholder(component.transform, field.Name + i, field.FieldType.GetElementType(), null, depth), i);
        }
        field.SetValue(target, array);
    }

    /// <summary>
    /// The manager of the field's type; for a base type (a handler declared by its base class) the
    /// one on the same object, otherwise the only one of that kind. A popup scene's objects refer to
    /// none: the engine keeps no references between scenes.
    /// </summary>
    private MonoBehaviour FindManager(Type type, Component owner)
    {
        MonoBehaviour manager;
        if (owner.gameObject.scene != gameObject.scene)
        {
            return null;
        }
        if (m_managers.TryGetValue(type, out manager) || type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component))
        {
            return manager;
        }
        List<MonoBehaviour> matches = m_managerList.FindAll(candidate => type.IsInstanceOfType(candidate));
        MonoBehaviour sameObject = matches.Find(candidate => candidate.gameObject == owner.gameObject);
        return sameObject != null ? sameObject : matches.Count == 1 ? matches[0] : null;
    }

    private UnityEngine.Object Placeholder(Transform parent, string name, Type type, Type[] kinds, int depth)
    {
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            return null;
        }
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
        {
            return type.GetConstructor(Type.EmptyTypes) != null ? (UnityEngine.Object)Activator.CreateInstance(type) : null;
        }
        // A prefab (a field named for a template or prefab) stays asleep with the templates; a scene
        // object sits with its owner and wakes with the scene.
        bool prefab = name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0
            || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
        GameObject go = new GameObject(name);
        if (parent is RectTransform)
        {
            // The objects a UI object refers to are UI objects too.
            go.AddComponent<RectTransform>();
        }
        go.transform.SetParent(prefab ? m_templates : depth == 0 ? m_scene : parent, false);
        go.SetActive(!IsScreen(type));
        if (kinds == null && type == typeof(MelriLor.Localisation.LocaliseText))
        {
            // A text's localiser sits on the text that it fills.
            kinds = new[] { typeof(Text), type };
        }
        foreach (Type kind in kinds ?? (type == typeof(GameObject) ? Type.EmptyTypes : new[] { type }))
        {
            Component component = go.GetComponent(kind) ?? go.AddComponent(kind);
            if (LayOutContents(kind.Name, go))
            {
                foreach (MonoBehaviour content in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (content.gameObject != go)
                    {
                        JoinReferences(content, depth + 1);
                    }
                }
            }
            JoinReferences(component, depth + 1);
        }
        return type == typeof(GameObject) ? (UnityEngine.Object)go : go.GetComponent(type);
    }

    /// <summary>
    /// The screens that the scene holds hidden until the game shows them.
    /// </summary>
    private static bool IsScreen(Type type)
    {
        return type == typeof(PVPRaidUI) || type == typeof(PVPDefenseSetupUI);
    }
}
