/*
 * Builds ISpell instances from spell definitions, falling back to a StubSpell when the definition
 * is null.
 */
#region using

#endregion

public static class SpellFactory
{
    /// <summary>
    /// A single empty definition shared by every stub spell.
    /// </summary>
    private static readonly SpellDefinition DummySpellDefinition = new SpellDefinition();

    public static ISpell CreateFromDefinitionID(ISpellCaster caster, string id)
    {
        // Looks the id up in CharacterManager's spell database, and a null result becomes a stub
        // in CreateFromDefinition.
        SpellDefinition definition = ManagerCollection.Get<CharacterManager>().SpellDatabase.GetDefinitionByStringId(id, true);
        return CreateFromDefinition(caster, definition);
    }

    public static ISpell CreateFromDefinition(ISpellCaster caster, SpellDefinition definition)
    {
        if (definition == null)
        {
            return new StubSpell(caster, DummySpellDefinition);
        }

        return new Spell(caster, definition);
    }
}
