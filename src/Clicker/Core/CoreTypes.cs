/*
 * Shared clicker enums and the time-update contract; MultiplierTypes is a bit set naming a
 * multiplier's sources and whether it applies online, offline or both.
 */
using System;

namespace Clicker.Core
{
    public enum CurrencyGeneratorRarity : int
    {
        Bronze = 0,
        Silver = 1,
        Gold = 2,
        Platinum = 3,
        Count = 4,
    }

    public interface IUpdatable
    {
        void UpdateTime(double deltaTime);
        void AddTime(double deltaTime);
    }

    public enum MultiplierAppState : int
    {
        Any = 0,
        /// <summary>
        /// OnlyFocused and OnlyUnfocused carry the same bits as MultiplierTypes.OnlyOnline (32) and
        /// OnlyOffline (16).
        /// </summary>
        OnlyFocused = 32,
        OnlyUnfocused = 16,
    }

    [Flags]
    public enum MultiplierTypes : int
    {
        Spell = 1,
        Trophy = 2,
        Wheel = 4,
        Present = 8,
        OnlyOffline = 16,
        OnlyOnline = 32,
        OnlineSpellOrTrophy = Spell | Trophy | OnlyOnline,
        AllOnline = Spell | Trophy | Wheel | Present | OnlyOnline,
        AllOffline = Spell | Trophy | Wheel | Present | OnlyOffline,
        /// <summary>
        /// 63 is all six flags together: 1+2+4+8+16+32.
        /// </summary>
        All = 63,
    }
}
