/*
 * Applies a spell's gold production speed multiplier to currency generators at one of three
 * scopes: all generators, one environment's group, or one room's generator. TryApplyEffect filters
 * on a valid multiplier and on the caster. ApplyEffect picks the scope from the spell's target
 * location, and each scope method checks a stack count against the spell's Stacking limit before
 * ApplyMultiplierTo adds a timed entry. The created multiplier and its collection are stored back
 * on the OngoingEffect, and later calls read them to avoid adding a second live multiplier for the
 * same effect.
 */
using System;
using UnityEngine;
using Clicker.Core;

public static class GoldProductionSpeedEffect
{
    public static void TryApplyEffect(OngoingEffect effect, SpellEffects parent)
    {
        // Only casters on the player team that are not Raider instances apply this boost.
        if (SpellHelper.IsValidMultiplier(effect.Definition.GoldProductionSpeedMultiplier)
            && effect.Caster.Team == Teams.Player
            && !(effect.Caster is Raider))
        {
            ApplyEffect(effect, parent);
        }
    }

    private static void ApplyEffect(OngoingEffect effect, SpellEffects parent)
    {
        // Target locations other than these three leave the effect unapplied.
        switch (parent.SpellDefinition.TargetLocation)
        {
            case SpellTargetLocation.Global:
                ApplyGlobalMultiplier(effect, parent);
                break;
            case SpellTargetLocation.Location:
                ApplyLocationMultiplier(effect, parent);
                break;
            case SpellTargetLocation.Room:
                ApplyRoomMultiplier(effect, parent);
                break;
        }
    }

    private static void ApplyGlobalMultiplier(OngoingEffect effect, SpellEffects parent)
    {
        // The comparison is <=, so a stack count equal to Stacking still applies.
        if (parent.GlobalMineStackCount(effect.Definition) <= parent.SpellDefinition.Stacking)
        {
            // A multiplier is added again only when none exists or the previous one has finished,
            // so repeated calls don't stack a second live boost from the same effect.
            if (effect.ActiveSpeedMultiplier == null || effect.ActiveSpeedMultiplier.IsDone())
            {
                ApplyMultiplierTo(effect, ManagerCollection.Get<CurrencyGeneratorManager>().SpeedMultipliers);
            }
        }
    }

    private static void ApplyLocationMultiplier(OngoingEffect effect, SpellEffects parent)
    {
        if (parent.EnvironmentMineStackCount(effect.Definition, effect.CastEnvironmentIndex) <= parent.SpellDefinition.Stacking)
        {
            if (effect.ActiveSpeedMultiplier == null || effect.ActiveSpeedMultiplier.IsDone())
            {
                CurrencyGeneratorGroup generatorGroup = ManagerCollection.Get<CurrencyGeneratorManager>()
                                                                  .GetCurrencyGeneratorGroup(effect.CastEnvironmentIndex);
                ApplyMultiplierTo(effect, generatorGroup.SpeedMultipliers);
            }
        }
    }

    private static void ApplyRoomMultiplier(OngoingEffect effect, SpellEffects parent)
    {
        // Negative room indices are rejected before the generator lookup.
        if (effect.CastRoomIndex >= 0 && parent.SpecificMineStackCount(effect.Definition, effect.CastEnvironmentIndex, effect.CastRoomIndex) <= parent.SpellDefinition.Stacking)
        {
            if (effect.ActiveSpeedMultiplier == null || effect.ActiveSpeedMultiplier.IsDone())
            {
                CurrencyGeneratorGroup generatorGroup = ManagerCollection.Get<CurrencyGeneratorManager>()
                                                                 .GetCurrencyGeneratorGroup(effect.CastEnvironmentIndex);
                CurrencyGenerator generator = generatorGroup.GetGenerator(effect.CastRoomIndex);
                ApplyMultiplierTo(effect, generator.SpeedMultipliers);
            }
        }
    }

    private static void ApplyMultiplierTo(OngoingEffect effect, MultiplierCollection collection)
    {
        double multipler_multiplied = effect.LevelledMultiply(effect.Definition.GoldProductionSpeedMultiplier);
        DKCLog.Log("Applying gold speed multiplier: " + effect.Definition.ID + " from spell " + effect.SpellDefinition.ID
                 + " with multiplier: " + multipler_multiplied + " from caster: " + effect.Caster,
                 new object[0]);

        // Present casters tag the multiplier as Present, and every other caster tags it as Spell.
        MultiplierTypes presentSpeedMultiplierType = effect.Caster is PresentSpells.PresentSpellCaster
            ? MultiplierTypes.Present
            : MultiplierTypes.Spell;

        CurrencyGeneratorMultiplier multiplier = null;
        // Durations at or above this threshold get a multiplier spanning DateTime.MinValue to
        // DateTime.MaxValue, which has no end.
        if (effect.DurationSeconds >= 2147483637.0)
        {
            multiplier = collection.AddTimed(presentSpeedMultiplierType, effect.Definition.MultiplierAppState,
                                     multipler_multiplied, DateTime.MinValue, DateTime.MaxValue);
        }
        else
        {
            // The start is backdated by the time the effect has already run, so an effect with 20
            // s elapsed gets a start time 20 s before now and keeps its original window.
            DateTime createTime = DKCTime.UtcNow - TimeSpan.FromSeconds(effect.ElapsedTime);
            multiplier = collection.AddTimed(presentSpeedMultiplierType, effect.Definition.MultiplierAppState,
                                     multipler_multiplied, createTime, effect.DurationSeconds);
        }

        // Stored so that the scope checks above can tell a live multiplier already exists for this
        // effect.
        effect.ActiveSpeedMultiplier = multiplier;
        effect.ActiveSpeedMultiplierCollection = collection;

        ManagerCollection.Get<SpellVisualsManager>().SpawnSpellVisuals(effect, null, SpellVisualTriggers.GoldSpeedBoost, string.Empty);
    }
}
