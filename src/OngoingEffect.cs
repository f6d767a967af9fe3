using System.Collections.Generic;

/// <summary>
/// One running instance of a spell effect: who cast it, where, for how long, and the targets and
/// gold speed multiplier it holds. Effects with an Id above 0 are registered with the
/// CharacterEffectManager; Terminate ends the effect and releases all it holds.
/// </summary>
public class OngoingEffect
{
    /// <summary>
    /// Effect ID of the last effect that was terminated, reported when a room UI breaks after a
    /// spell is removed.
    /// </summary>
    public static string MostRecentSpellEffectId { get; private set; }

    public ulong                        Id                                  { get; set; }
    public SpellEffectDefinition        Definition                          { get; set; }
    public SpellDefinition              SpellDefinition                     { get; set; }
    public ISpellCaster                 Caster                              { get; set; }
    public ISpellTarget                 InitialTarget                       { get; set; }

    public double                       DurationSeconds                     { get; set; }
    public double                       ElapsedTime                         { get; set; }

    /// <summary>
    /// Where the effect was cast from. A negative CastPosition means the caster's own position.
    /// </summary>
    public int                          CastEnvironmentIndex                { get; set; }
    public int                          CastRoomIndex                       { get; set; }
    public float                        CastPosition                        { get; set; }

    public bool                         IsStun                              { get; set; }

    /// <summary>
    /// Scale for every amount of the definition, from the caster's level. 1 leaves amounts as
    /// authored.
    /// </summary>
    public float                        LevelMultiplier                     { get; set; }

    public CurrencyGeneratorMultiplier  ActiveSpeedMultiplier               { get; set; }
    public MultiplierCollection         ActiveSpeedMultiplierCollection     { get; set; }

    private List<ISpellTarget>          m_targets                           =  new List<ISpellTarget>();
    private bool                        m_terminated;

    public OngoingEffect()
    {
        LevelMultiplier = 1.0f;
    }

    /// <summary>
    /// False once terminated or once the elapsed time reaches the duration.
    /// </summary>
    public bool IsActuallyOngoing()
    {
        return m_terminated == false && ElapsedTime < DurationSeconds;
    }

    /// <summary>
    /// True when the effect changes its targets for as long as it lasts: their damage, health or
    /// tap damage, or stops them acting.
    /// </summary>
    public bool IsMultiplier()
    {
        return IsStun
            || SpellHelper.IsValidMultiplier(Definition.AttackDamageMultiplier)
            || SpellHelper.IsValidMultiplier(Definition.BaseHealthMultiplier)
            || SpellHelper.IsValidMultiplier(Definition.TapDamageMultiplier)
            || Definition.Stun
            || Definition.Silence
            || Definition.DisableTrap;
    }

    public float LevelledMultiply(float amount)
    {
        return amount * LevelMultiplier;
    }

    /// <summary>
    /// Records a target that accepted this effect, so Terminate can clear it there.
    /// </summary>
    public void AddTarget(ISpellTarget target)
    {
        m_targets.Add(target);
    }

    /// <summary>
    /// Ends the effect at once: removes its gold speed multiplier, clears it from its targets and
    /// unregisters it. Later calls do nothing.
    /// </summary>
    public void Terminate()
    {
        if (m_terminated)
        {
            return;
        }

        m_terminated                                   =  true;
        MostRecentSpellEffectId                        =  Definition.ID;

        if (ActiveSpeedMultiplier != null)
        {
            ActiveSpeedMultiplierCollection.Remove(ActiveSpeedMultiplier);
            ActiveSpeedMultiplier                      =  null;
            ActiveSpeedMultiplierCollection            =  null;
        }

        for (int i = 0; i < m_targets.Count; ++i)
        {
            m_targets[i].ClearOngoingEffect(Id);
        }
        m_targets.Clear();

        if (Id > 0)
        {
            ManagerCollection.Get<CharacterEffectManager>().RemoveOngoingEffect(this);
        }
    }
}
