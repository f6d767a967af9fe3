/*
 * Serialized generator group: ID returns the location id, while Index returns the separate numeric
 * m_id.
 */
namespace Clicker.Data
{
    [System.Serializable]
	public class CurrencyGeneratorGroupDefinition : DatabaseDefinition
	{
	    [UnityEngine.SerializeField] string m_locationId;
	    [UnityEngine.SerializeField] int m_id;
	    [UnityEngine.SerializeField] double m_basePrice;

	    public int Index { get { return m_id; } }
	    public override string ID { get { return m_locationId; } }
	    public double BasePrice { get { return m_basePrice; } }
	}
}
