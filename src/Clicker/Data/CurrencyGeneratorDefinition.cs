/*
 * Serializable record of one currency generator's tuning values: ID, base price, time and output,
 * price and output inflation, and currency. Each property only returns a field filled through
 * Unity serialization; nothing here computes prices.
 */
using System;
using UnityEngine;

namespace Clicker.Data
{
	[Serializable]
	public class CurrencyGeneratorDefinition : DatabaseDefinition
	{
		/// <summary>
		/// ID comes from the string generator id field, not from the integer m_id field.
		/// </summary>
		public override string ID { get { return m_currencyGeneratorId; } }
		public double BasePrice { get { return m_basePrice; } }
        public double BaseTime { get { return m_baseTime; } }
        public double BaseOutput { get {return m_baseOutput;} }
		/// <summary>
		/// Inflation exposes the price inflation field; InflationOutput is the separate output-side
		/// factor.
		/// </summary>
		public double Inflation { get { return m_inflationPrice; } }
		public double InflationOutput { get { return m_inflationOutput; } }
		public Currency Currency { get { return m_currency; } }

		[SerializeField] private string m_currencyGeneratorId;
		[SerializeField] private int m_id;
		[SerializeField] private double m_basePrice;
		[SerializeField] private double m_inflationPrice;
		[SerializeField] private double m_baseOutput;
		[SerializeField] private double m_inflationOutput;
        [SerializeField] private double m_baseTime;
        [SerializeField] private Currency m_currency;
	}
}
