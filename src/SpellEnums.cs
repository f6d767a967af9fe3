/// <summary>
/// Describes a spell: what triggers a cast, where and whom it targets, how targets are picked, and
/// where and when its visuals play; in four of these enums None at 0 is the default value.
/// </summary>
public enum SpellCastTrigger : int
{
    None = 0,
    Castable = 1,
    WhenHealed = 2,
    OnHealing = 3,
    WhenDamaged = 4,
    WhenAttacked = 5,
    OnAttack = 6,
    OnDeath = 7,
    OnTapDamage = 8,
    OnKill = 9,
    Constant = 10,
    OnTrap = 11,
    OnTap = 12,
}

public enum SpellTargetLocation : int
{
    None = 0,
    Room = 1,
    Location = 2,
    Global = 3,
    EnemyDungeon = 4,
    PlayersDungeon = 5,
    TrapZone = 6,
    AdjacentBelow = 7,
    AdjacentAbove = 8,
    AdjacentBoth = 9,
    RoomBelow = 10,
    RoomAbove = 11,
}

public enum SpellTargetType : int
{
    None = 0,
    Enemies = 1,
    Allies = 2,
    AllCharacters = 3,
    Mines = 4,
    /// <summary>
    /// PVP and PVE pick which raids a dungeon dollar bonus counts for: player-versus-player raids
    /// or audits.
    /// </summary>
    PVP = 5,
    PVE = 6,
}

public enum SpellTargeting : int
{
    None = 0,
    All = 1,
    Closest = 2,
    Random = 3,
    Self = 4,
    Trigger = 5,
    AllExceptTrigger = 6,
    Trap = 7,
    AllExceptSelf = 8,
}

public enum SpellVisualTargets : int
{
    Caster = 0,
    Targets = 1,
    Room = 2,
    CurrentRoom = 3,
    AllRooms = 4,
    /// <summary>
    /// These share names with SpellTargetLocation but not numbers: AdjacentBelow is 5 here and 7
    /// there, so casting 5 from here to SpellTargetLocation gives PlayersDungeon.
    /// </summary>
    AdjacentBelow = 5,
    AdjacentAbove = 6,
    AdjacentBoth = 7,
    RoomBelow = 8,
    RoomAbove = 9,
    AllDojosAllRooms = 10,
}

public enum SpellVisualTriggers : int
{
    /// <summary>
    /// Invalid is -1 and the numbers 1 and 4 are unassigned, so not every value up to 11 names a
    /// trigger.
    /// </summary>
    Invalid = -1,
    ApplyEffect = 0,
    Nuke = 2,
    Heal = 3,
    Knockback = 5,
    BeginEffect_Target = 6,
    BeginEffect_Caster = 7,
    GoldGain = 8,
    GoldSpeedBoost = 9,
    GoldProductionBoost = 10,
    ApplyEffect_Once = 11,
}
