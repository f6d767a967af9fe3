/*
 * Non-character spell caster that reports the environment given at construction as its
 * EnvironmentIndex.
 */
using UnityEngine;

public class PetSpellCaster : NonCharacterCaster
{
    EnvironmentIndex m_environmentIndex;
    public PetSpellCaster(EnvironmentIndex environment)
    {
        m_environmentIndex = environment;
    }

    public override int EnvironmentIndex
    {
        get
        {
            return (int)m_environmentIndex;
        }
    }
}
