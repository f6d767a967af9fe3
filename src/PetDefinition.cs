/*
 * Holds one pet's ID, product ID, environment and spell ID, all of them exposed read-only.
 */
using UnityEngine;

[System.Serializable]
public class PetDefinition : DatabaseDefinition
{
    /// <summary>
    /// Lists the private field names as plain strings. The compiler does not check them, so
    /// renaming a field leaves this list stale.
    /// </summary>
    public static string[] CSVMappings =
        new string[]
        {
            "m_petId",
            "m_productId",
            "m_environment",
            "m_spellId"
        };

    [SerializeField] private string m_petId;
    [SerializeField] private string m_productId;
    [SerializeField] private EnvironmentIndex m_environment;
    [SerializeField] private string m_spellId;

    override public string ID
    {
        get { return m_petId; }
    }

    public string ProductID {
        get { return m_productId; }
    }

    public EnvironmentIndex Environment
    {
        get { return m_environment; }
    }

    public string SpellID
    {
        get { return m_spellId; }
    }
}
