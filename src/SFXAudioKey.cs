// Keys/IDs of all SFX
public enum SFXAudioKey : int
{
    /// <summary>
    /// None is 0, the default value of SFXAudioKey, so an unset key field reads as None.
    /// </summary>
    None = 0,

    /// <summary>
    /// Keys are grouped into numeric blocks, one per feature, with gaps between blocks; a key's
    /// number, not its position, is its identity, so reordering lines changes nothing but
    /// renumbering does.
    /// </summary>
    UI_Button_Generic = 1,
    UI_Button_BottomBar = 2,

    /// <summary>
    /// The four room-purchase buttons for 1X, 10X, 50X and MAX quantities take consecutive values 3
    /// to 6.
    /// </summary>
    UI_Button_RoomPurchase1X = 3,
    UI_Button_RoomPurchase10X = 4,
    UI_Button_RoomPurchase50X = 5,
    UI_Button_RoomPurchaseMAX = 6,

    UI_Button_BuyNewRoom = 7,

    UI_Button_Multibuy = 8,
    UI_Button_Conjure = 9,
    UI_Button_ConjureConfirm = 10,

    UI_Button_MonsterUpgrade = 11,
    UI_Button_MissionRewardClaim = 12,

    UI_Button_Revive = 13,

    /// <summary>
    /// Tutorial popup keys start at 51, leaving 14 to 50 unassigned after the button block ends at
    /// 13.
    /// </summary>
    TutorialPopup_Dismiss = 51,
    TutorialPopup_Kara = 52,
    TutorialPopup_GG = 53,
    TutorialPopup_Merchant = 54,
    TutorialPopup_Auntie = 55,

    UI_Generic_PopupOpen = 76,
    
    Raid_Started = 77,
    
    Generic_GoblinPoke = 78,
    Generic_FemaleGoblinPoke = 79,
    Generic_CollectionPopupText = 80,

    /// <summary>
    /// PSA, monster-select and raid keys fill the 100s in small sub-blocks: 101-102, 111-112 and
    /// 121-132.
    /// </summary>
    PSA_Announcement = 101,
    PSA_Chime = 102,

    MonsterSelectAssign = 111,
    MonsterSelectInfoPopup = 112,

    RaidAIVictory = 121,
    RaidAIDefeat = 122,

    RaidPVPKey = 123,
    RaidMatchUp = 124,
    RaidTournamentResults = 125,
    RaidRoomDestroyed = 126,
    RaidCoinLoss = 127,

    RaidPVPHub_LeftGoblin = 128,
    RaidPVPHub_RightGoblin = 129,
    RaidPVPHub_SwordAndPencilClash = 130,
    RaidPVPHub_LevelUp = 131,

    RaidPVPPointNoKey = 132,
    
    // Region Attack Hit Sounds
    AttackHit_LargeBlunt = 201,
    /// <summary>
    /// Attack hit keys run 201 to 207 without gaps.
    /// </summary>
    AttackHit_SmallBlunt = 202,
    AttackHit_Sharp = 203,
    AttackHit_Arrow = 204,
    AttackHit_Magical = 205,
    AttackHit_Tap = 206,
    AttackHit_BottleSmash = 207,

    // Region Dispenser Enter/Exit
    CopyRoom_Machine = 301,
    /// <summary>
    /// Dispenser keys are sparse: 301, then 308-309 and 313-314, with the numbers between
    /// unassigned.
    /// </summary>
    MineShaftRoom_CartEmpty = 308,
    MineShaftRoom_PickAxe = 309,

    SmeltingRoom_Poor = 313,
    SmeltingRoom_TrapDoor = 314,

    // Region Prestige
    Prestige_CheckSlam = 501,
    Prestige_Fire = 502,
    Prestige_MusicStab = 503,
    Prestige_ScrollPopUp = 504,
    Prestige_InsurancePayout = 505,
    Prestige_Flood = 506,

    // Region IVI Wheel
    IVIWheel_SpinningWheelLoop = 551,
    /// <summary>
    /// SpinningWheelLoop is 551 and 552 is unassigned, so the Times keys start at 553; their
    /// numbers do not encode the multiplier, e.g. Times8 is 558, right after Times6 at 557.
    /// </summary>
    IVIWheel_Times2 = 553,
    IVIWheel_Times3 = 554,
    IVIWheel_Times4 = 555,
    IVIWheel_Times5 = 556,
    IVIWheel_Times6 = 557,
    IVIWheel_Times8 = 558,

    // Region Presents
    Presents_Courier_IdleFlap = 701,
    Presents_Courier_Entrance = 702,
    Presents_Courier_ChestFall_Soft = 703,
    Presents_Courier_ChestFall_Premium = 704,
    Presents_Courier_ChestFall_IVI = 705,

    // Region Chests
    ChestFlow_MonsterCard = 801, 
    /// <summary>
    /// Chests at 801-818, environments at 821-825 and trophies at 831-833 share the 800s, split by
    /// tens.
    /// </summary>
    ChestFlow_SoftCurrency = 802, 
    ChestFlow_PremiumCurrency = 803, 
    ChestFlow_WoodenChest = 804, 
    ChestFlow_MetallicChest = 805, 
    ChestFlow_GoldenChest = 806, 
    ChestFlow_SuperChest = 807, 
    ChestFlow_MegaChest = 808, 
    ChestFlow_HyperChest = 809, 
    ChestFlow_UltraChest = 810, 
    ChestFlow_OpenChest = 811, 
    ChestFlow_GiftBox = 812, 
    ChestFlow_GiftBoxOpen = 813, 
    ChestFlow_SpellCard = 814, 
    ChestFlow_TrapCard = 815,
    ChestFlow_DungeonDollars = 816,
    ChestFlow_RaidKeys = 817,
    ChestFlow_PoisonCurrency = 818,

    // Region Environments
    Environment_HeadQuarters = 821,
    Environment_ChillsVille = 822,
    Environment_FireFortuna = 823, 
    Environment_FloatingIsles = 824, 
    Environment_Boggington = 825,

    // Region Trophies
    Trophies_Silver = 831,
    Trophies_Gold = 832,
    Trophies_Platinum = 833,

    // Region RoomPurchase
    Room_Cubicle = 1261,
    /// <summary>
    /// Room keys follow on from Room_Cubicle at 1261, one per room up to Room_Midas at 1268.
    /// </summary>
    Room_CopyRoom = 1262,
    Room_MineShaft = 1263,
    Room_Smelting = 1264,
    Room_GoldTrees = 1265,
    Room_GoldenGeese = 1266,
    Room_Rapunzel = 1267,
    Room_Midas = 1268,

    // Region Spells
    Spell_DamageBuff = 1401,
    Spell_DamageClosestEnemy = 1402,
    Spell_DamageEnemyOnDeath = 1403,
    Spell_Debuff = 1404,
    Spell_DragonBreath = 1405,
    Spell_GoldBuff = 1406,
    Spell_Heal = 1407,
    Spell_Knockback = 1408,
    Spell_RoomDamage = 1409,
    Spell_GoldTap = 1410,
    Spell_Snowstorm = 1411,
    Spell_TapDamageIncreaseBuff = 1412,
    Spell_GainGold = 1413,
    Spell_GainGoldSpeed = 1414,
    Spell_Stun = 1415,

    // Region SpellCards
    SpellCard_BuffAttackDmg = 1801,
    SpellCard_DebuffAttackDmg = 1802,
    SpellCard_BuffMoveSpeed = 1803,
    SpellCard_StunAll = 1804,
    SpellCard_BuffTapDamage = 1805,
    SpellCard_PushSlowMoveSpeed = 1806,
    SpellCard_DisableTraps = 1807,
    SpellCard_HealTwice = 1808,
    SpellCard_NukeAll = 1809,

    // Region Traps
    Trap_Common_WorkloadWam_Attack = 1901,
    /// <summary>
    /// Trap keys step by 20 from 1901 to 2061, one slot per trap, leaving the 19 numbers after each
    /// unused.
    /// </summary>
    Trap_Common_AlterOfTap_Poke = 1921,
    Trap_Common_NumberCrank_Poke = 1941,
    Trap_Rare_Paincils_Attack = 1961,
    Trap_Rare_LilFacePuncher_Attack = 1981,
    Trap_Rare_DeskFan_Attack = 2001,
    Trap_Epic_PainPlanes_Attack = 2021,
    Trap_Epic_FilingClobbinet_Attack = 2041,
    Trap_Epic_CoffeeCourage_Attack = 2061,

    // Region Monsters
    Common_Mage_Attack = 2081,
    /// <summary>
    /// Monster keys continue the same 20-step from 2081; within a slot Attack, Death and Enter or
    /// Poke take offsets 0, 1 and 2, e.g. Common_Giant runs 2101 to 2103.
    /// </summary>
    Common_Mage_Death = 2082,
    Common_Mage_Enter = 2083,
    Common_Giant_Attack = 2101,
    Common_Giant_Death = 2102,
    Common_Giant_Enter = 2103,
    Common_Healer_Attack = 2121,
    Common_Healer_Death = 2122,
    Common_Healer_Enter = 2123,
    Epic_JadeRabbit_Attack = 2141,
    Epic_JadeRabbit_Death = 2142,
    Epic_JadeRabbit_Poke = 2143,
    Epic_AccountDracula_Attack = 2161,
    Epic_AccountDracula_Death = 2162,
    Epic_AccountDracula_Poke = 2163,

    // Region DungeonRooms
    Common_KungFuKid_Attack = 2701,
    /// <summary>
    /// Dungeon room characters reuse that pattern from 2701 in steps of 20 up to 2801, and the Epic
    /// ones add Special at offset 3, e.g. Epic_Gymbro_Special is 2744.
    /// </summary>
    Common_KungFuKid_Death = 2702,
    Common_KungFuKid_Poke = 2703,
    Common_Punk_Attack = 2721,
    Common_Punk_Death = 2722,
    Common_Punk_Poke = 2723,
    Epic_Gymbro_Attack = 2741,
    Epic_Gymbro_Death = 2742,
    Epic_Gymbro_Poke = 2743,
    Epic_Gymbro_Special = 2744,
    Epic_PingpongGuy_Attack = 2761,
    Epic_PingpongGuy_Death = 2762,
    Epic_PingpongGuy_Poke = 2763,
    Epic_PingpongGuy_Special = 2764,
    Common_WushuGirl_Attack = 2781,
    Common_WushuGirl_Death = 2782,
    Common_WushuGirl_Poke = 2783,
    Common_GentlemanBoxer_Attack = 2801,
    Common_GentlemanBoxer_Death = 2802,
    Common_GentlemanBoxer_Poke = 2803,
    /// <summary>
    /// Kitchen keys take 2821-2824 and mess hall keys 2861-2864, skipping the 2841 slot.
    /// </summary>
    Kitchen_cauldronA = 2821,
    Kitchen_cauldronB = 2822,
    Kitchen_cauldronC = 2823,
    Kitchen_pots = 2824,
    MessHall_eater = 2861,
    MessHall_swatter = 2862,
    MessHall_balancer = 2863,
    MessHall_kicker = 2864,
    /// <summary>
    /// DRoom keys run 2901 to 2908, then the Epic special keys take 2921-2925.
    /// </summary>
    DRoom_SparringRoom = 2901,
    DRoom_MessHall = 2902,
    DRoom_Lockers = 2903,
    DRoom_Lounge = 2904,
    DRoom_KataRoom = 2905,
    DRoom_MeditationRoom = 2906,
    DRoom_Kitchen = 2907,

    DRoom_Room = 2908,
    Epic_Monkey_Pingpong_Special = 2921,
    Epic_Crane_CleanerKen_Special = 2922,
    Epic_Tiger_MrBling_Special = 2923,
    Epic_Crane_Kunai_Ninja_Special = 2924,
    Epic_Tiger_Katana_Red_Special = 2925,

    // Region Prestige
    Prestige_YinYang_Gate = 2941,
    /// <summary>
    /// This second Prestige group uses 2941-2942, apart from the first at 501-506, so the two never
    /// share a value.
    /// </summary>
    Prestige_Transcend_GGtoGate = 2942,

    // Region SchoolRank
    Faction_Select_BrowsingFaction = 2981,
    /// <summary>
    /// Faction keys begin with a browsing key at 2981, then one selection key per faction at
    /// 2982-2984.
    /// </summary>
    Faction_Select_FuriousFistSelected = 2982,
    Faction_Select_HiddenClawSelected = 2983,
    Faction_Select_SteadyPalmSelected = 2984,

    // Region Showdown 
    ShowdownEnd_Complete1st = 3021,
    /// <summary>
    /// Showdown end keys run 3021 to 3034 without gaps, followed by the select-to-attack keys at
    /// 3061-3063.
    /// </summary>
    ShowdownEnd_Complete2nd = 3022,
    ShowdownEnd_Complete3rd = 3023,
    ShowdownEnd_Cheer = 3024,
    ShowdownEnd_BoardPopup = 3025,
    ShowdownEnd_PlayerRank_1st = 3026,
    ShowdownEnd_PlayerRank_2nd = 3027,
    ShowdownEnd_PlayerRank_3rd = 3028,
    ShowdownEnd_PlayerRank = 3029,
    ShowdownEnd_FuriousFist_Won = 3030,
    ShowdownEnd_HiddenClaw_Won = 3031,
    ShowdownEnd_SteadyPalm_Won = 3032,
    ShowdownEnd_LootPopup = 3033,
    ShowdownEnd_ContinueButton = 3034,

    // Region SelectToAttack
    SelectToAttack_WhooshTop = 3061,
    SelectToAttack_WhooshBottom = 3062,
    SelectToAttack_SelectedFaction = 3063,

    /// <summary>
    /// Matchmaking keys start a new thousand at 4001, and pet keys follow at 4021-4024, the highest
    /// values in the enum.
    /// </summary>
    Matchmaking_TopBanner_Clan = 4001,
    Matchmaking_BottomBanner_Clan = 4002,
    Matchmaking_RivalDojoFound = 4003,
    Matchmaking_popup = 4004,


    Pet_Pig_Attack= 4021,
    Pet_Pig_Chomp = 4022,
    Pet_Pig_HPBuff = 4023,
    Pet_Pig_Tap = 4024,
};
