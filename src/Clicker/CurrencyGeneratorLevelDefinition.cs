/*
 * Holds one level of a currency generator as serialized data: its ID, level number, counts, star
 * count, rarity and a max-level flag, all read-only through properties. Equality and ordering both
 * go by Level alone, so two definitions with different IDs but the same level compare equal and
 * sort together.
 */
using System;
using UnityEngine;

namespace Clicker
{
	namespace Core
	{
		[Serializable]
		public class CurrencyGeneratorLevelDefinition : DatabaseDefinition, IComparable<CurrencyGeneratorLevelDefinition>
		{
		    [SerializeField] private string m_generatorLevelId;

			[SerializeField] private int m_level;
			[SerializeField] private int m_count;
			[SerializeField] private int m_nextCount;
			[SerializeField] private int m_starCount;

			[SerializeField] private CurrencyGeneratorRarity m_rarity;

            [SerializeField] private bool m_maxLevel = false;

            public override string ID
            {
                get { return m_generatorLevelId; }
            }

            public int Level
			{
				get { return m_level; }
			}

			public int Count
			{
				get { return m_count; }
			}

			public int NextCount
			{
				get { return m_nextCount; }
			}

			public int StarCount
			{
				get { return m_starCount; }
			}

			public CurrencyGeneratorRarity Rarity
			{
				get { return m_rarity; }
			}

            public bool MaxLevel
            {
                get { return m_maxLevel; }
            }

		    #region Overrides

			/// <summary>
			/// Another CurrencyGeneratorLevelDefinition is compared through the == operator below,
			/// that is by Level; any other object falls back to the base Equals.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj is CurrencyGeneratorLevelDefinition)
				{
					return this == (obj as CurrencyGeneratorLevelDefinition);
				}
				return base.Equals (obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public static bool operator ==(CurrencyGeneratorLevelDefinition a, CurrencyGeneratorLevelDefinition b)
			{
                // The casts to object make these null checks compare references instead of calling
                // this operator again, which would recurse without end.
                if (((object)a == null) && ((object)b == null)) return true;

                if (((object)a == null) || ((object)b == null)) return false;

				return (a.Level == b.Level);
			}

			public static  bool operator !=(CurrencyGeneratorLevelDefinition a, CurrencyGeneratorLevelDefinition b)
			{
				return !(a == b);
			}

			#endregion

			/// <summary>
			/// Orders ascending by Level, so levels 3, 1, 2 sort to 1, 2, 3.
			/// </summary>
			public int CompareTo(CurrencyGeneratorLevelDefinition other)
			{
				return Level.CompareTo(other.Level);
			}
		}
	}
}
