/*
 * Keeps tracking values in memory caches keyed by a prefixed name and persists them to PlayerPrefs
 * only when Flush is called. Getters read the cache first and fall back to PlayerPrefs, caching
 * what they load; setters update only the cache. Key strings are built and memoized by KeyCache
 * instances: PlayerProgress becomes key 20, which GetFinalKey turns into tr:20 before storage.
 * Currency, chest and collectable totals share OverallValue.CurrencyAmount and differ by gain or
 * spend and by item code.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TrackingStorage
{
	public enum CurrencyChange
	{
		Gain,
		Spend
	}

	public const string ROOM_PROGRESS_KEY = "ru:max";
	public const string ENVIRONMENT_PROGRESS_KEY = "eu:max";

	/// <summary>
	/// The numeric values become part of stored key names, so changing a number orphans data saved
	/// under the old key.
	/// </summary>
	public enum OverallValue
	{
		// currency
		PurchaseCount = 10, 
		PurchaseAmount = 11,
		PurchaseCurrency = 12,
		CurrencyAmount = 13,

		// progression
		PlayerProgress = 20,

		// performance
		Performance = 30,

		// levels/rooms
		LevelEnds = 40,
		LevelStarts = 50,
        RaidStartsThisEnvironment = 55,
		NumRaids = 56,
		NumPvPRaids = 57,
		
		// session stats
		Playtime = 60,
		Sessions = 110,
		ActiveDays = 120,
		LastActiveDay = 130,
	}

	private static Dictionary<string,float> m_cachedFloats = new Dictionary<string, float>();
	private static Dictionary<string,string> m_cachedStrings = new Dictionary<string, string>();
	private static Dictionary<string,int> m_cachedInts = new Dictionary<string, int>();
	private static Dictionary<string,double> m_cachedDoubles = new Dictionary<string, double>();

	private static KeyCache<int> m_chestKeys = new KeyCache<int>( "ch" );
	private static KeyCache<string> m_collectableKeys = new KeyCache<string>( "ga" );
	private static KeyCache<string> m_fullKeyCache = new KeyCache<string>( "tr:" );
	/// <summary>
	/// An empty prefix means this cache only turns the enum number into text.
	/// </summary>
	private static KeyCache<int> m_overallValueKeyCache = new KeyCache<int>( string.Empty );
	private static KeyCache<int, string> m_valueIndexCache = new KeyCache<int, string>( string.Empty, ":" );
	private static KeyCache<int, string, string> m_overallCurrencyKeyCache = new KeyCache<int, string, string>( "ov:", ":" );
	private static KeyCache<int, string, string> m_overallChestKeyCache = new KeyCache<int, string, string>( "ov:", ":" );
	private static KeyCache<int, string, string> m_overallCollectableKeyCache = new KeyCache<int, string, string>( "ov:", ":" );

	#region General Storage
	public static int GetInt( OverallValue type )
	{
		// Two key steps apply: GetKey gives the enum's number, then GetInt adds tr:, so
		// PurchaseCount reads tr:10.
		return GetInt(GetKey( type ), 0);
	}
	
	public static void SetInt( OverallValue type, int value )
	{
		SetInt(GetKey( type ), value);
	}

	/// <summary>
	/// The sub-index is appended after a colon: LevelEnds with sub-index 2 becomes 40:2, stored as
	/// tr:40:2.
	/// </summary>
	public static int GetInt( OverallValue type, string sub_index )
	{
		return GetInt(GetKey( type, sub_index ), 0);
	}

	public static void SetInt( OverallValue type, string sub_index, int value )
	{
		SetInt(GetKey( type, sub_index ), value);
	}

	public static float GetFloat( OverallValue type, float defaultValue = 0.0f )
	{
		return GetFloat(GetKey( type ), defaultValue);
	}
	
	public static void SetFloat( OverallValue type, float value )
	{
		SetFloat(GetKey( type ), value);
	}
	
	public static string GetString( OverallValue type )
	{
		return GetString(GetKey( type ));
	}
	
	public static void SetString( OverallValue type, string value )
	{
		SetString(GetKey( type ), value);
	}
	#endregion

	#region Standard Data Accessors
	/// <summary>
	/// Whatever is loaded is cached, including defaultValue when PlayerPrefs has no entry, so later
	/// calls return that value whatever default they pass.
	/// </summary>
	public static int GetInt( string input, int defaultValue = 0 )
	{
		string finalKey = GetFinalKey( input );
		int value = defaultValue;
		if ( !m_cachedInts.TryGetValue( finalKey, out value ) )
		{
			value = PlayerPrefs.GetInt( finalKey, defaultValue );
			m_cachedInts[finalKey] = value;
		}
		return value;
	}
	
	/// <summary>
	/// Not persisted until Flush; a value set here and never flushed is lost when the process ends.
	/// </summary>
	public static void SetInt( string input, int value )
	{
		string finalKey = GetFinalKey( input );
		m_cachedInts[finalKey] = value;
	}
	
	public static float GetFloat( string input, float defaultValue = 0.0f )
	{
		string finalKey = GetFinalKey( input );
		float value = defaultValue;
		if ( !m_cachedFloats.TryGetValue( finalKey, out value ) )
		{
			value = PlayerPrefs.GetFloat( finalKey, defaultValue );
			m_cachedFloats[finalKey] = value;
		}
		
		return value;
	}
	
	public static void SetFloat( string input, float value )
	{
		string finalKey = GetFinalKey( input );
		m_cachedFloats[finalKey] = value;
	}

	public static double GetDouble( string input, double defaultValue = 0.0 )
	{
		string finalKey = GetFinalKey( input );
		double value = defaultValue;
		if ( !m_cachedDoubles.TryGetValue( finalKey, out value ) )
		{
			// Doubles are stored as strings in round-trip R format so the full precision survives;
			// Flush writes them the same way.
			value = double.Parse( PlayerPrefs.GetString( finalKey, defaultValue.ToString( "R" ) ) );
			m_cachedDoubles[finalKey] = value;
		}
		
		return value;
	}

	public static void SetDouble( string input, double value )
	{
		string finalKey = GetFinalKey( input );
		m_cachedDoubles[finalKey] = value;
	}
	
	public static string GetString( string input )
	{
		string finalKey = GetFinalKey( input );
		string value = string.Empty;
		if ( !m_cachedStrings.TryGetValue( finalKey, out value ) )
		{
			value = PlayerPrefs.GetString( finalKey, string.Empty );
			m_cachedStrings[finalKey] = value;
		}
		return value;
	}
	
	public static void SetString( string input, string value )
	{
		string finalKey = GetFinalKey( input );
		m_cachedStrings[finalKey] = value;
	}
	#endregion

	/// <summary>
	/// Writes every cached entry, whether read or set, back to PlayerPrefs and then saves; the
	/// caches are kept, so later reads still come from memory.
	/// </summary>
	public static void Flush()
	{
		DKCLog.Log( "Flushing TrackingStorage" );
		
		foreach( KeyValuePair<string,float> pair in m_cachedFloats )
		{
			PlayerPrefs.SetFloat( pair.Key, pair.Value );
		}

		foreach( KeyValuePair<string,int> pair in m_cachedInts )
		{
			PlayerPrefs.SetInt( pair.Key, pair.Value );
		}

		foreach( KeyValuePair<string,string> pair in m_cachedStrings )
		{
			PlayerPrefs.SetString( pair.Key, pair.Value );
		}

		foreach( KeyValuePair<string,double> pair in m_cachedDoubles )
		{
			PlayerPrefs.SetString( pair.Key, pair.Value.ToString( "R" ) );
		}
		
		PlayerPrefs.Save();
	}
	
	public static string GetChestKey( Chest chest )
	{
		// The chest type's enum number forms the key, so type 3 becomes ch3.
		int chestType = (int)chest.Definition.Type;
		return m_chestKeys.GetKey( chestType );
	}
	
	public static string GetCollectableKey( string collectableId )
	{
		return m_collectableKeys.GetKey( collectableId );
	}
	
	public static string GetFinalKey( string input )
	{
		return m_fullKeyCache.GetKey( input );
	}
	
	public static string GetKey( OverallValue type )
	{
		return m_overallValueKeyCache.GetKey( (int) type );
	}
	
	public static string GetKey( OverallValue type, string sub_index )
	{
		return m_valueIndexCache.GetKey( (int) type, sub_index );
	}
	
	public static string GetOverallCurrencyKey( Currency currency, CurrencyChange change )
	{
		// For example, spending PremiumCurrency builds ov:13:cs:pm and gaining SoftCurrency builds
		// ov:13:cg:sf.
		string key = m_overallCurrencyKeyCache.GetKey( (int) OverallValue.CurrencyAmount, change == CurrencyChange.Spend ? "cs" : "cg", GetCurrencyKey( currency ) );
		return key;
	}
	
	private static string GetCurrencyKey( Currency currency )
	{
		switch ( currency )
		{
			case Currency.SoftCurrency:
				return "sf";
			case Currency.PremiumCurrency:
				return "pm";
			case Currency.PrestigeCurrency:
				return "pr";
			default:
				return string.Empty;
		}
	}
	
	public static string GetOverallChestKey( Chest chest, CurrencyChange change )
	{
		// The chest key is nested inside, so spending a chest of type 3 yields ov:13:cs:ch3.
		string key = m_overallChestKeyCache.GetKey( (int) OverallValue.CurrencyAmount, change == CurrencyChange.Spend ? "cs" : "cg", GetChestKey( chest ) );
		return key;
	}
	
	public static string GetOverallCollectableKey( string collectableId, CurrencyChange change )
	{
		// Collectable IDs get the ga prefix first, so gaining collectable x yields ov:13:cg:gax.
		string key = m_overallCollectableKeyCache.GetKey( (int) OverallValue.CurrencyAmount, change == CurrencyChange.Spend ? "cs" : "cg", GetCollectableKey( collectableId ) );
		return key;
	}
}

/// <summary>
/// Memoizes the prefix plus the input's string form for each input, so each distinct key string is
/// built once and the same instance is returned afterwards.
/// </summary>
public class KeyCache<K1>
{
	Dictionary<K1, string> m_finalKeys = new Dictionary<K1, string>();
	string m_prefix = string.Empty;

	public KeyCache( string prefix )
	{
		m_prefix = prefix;
	}
	
	public string GetKey( K1 input )
	{
		string fullKey;
		if ( !m_finalKeys.TryGetValue( input, out fullKey ) )
		{
			// Concatenation calls ToString on the input, so an int 5 with prefix ch gives ch5.
			fullKey = m_prefix + input;
			m_finalKeys[input] = fullKey;
		}
		
		return fullKey;
	}
}

/// <summary>
/// Two-level cache whose key is prefix, first input, divider, second input; for example, an empty
/// prefix, 40 and abc with divider : give 40:abc.
/// </summary>
public class KeyCache<K1, K2>
{
	Dictionary<K1, Dictionary<K2, string>> m_finalKeys = new Dictionary<K1, Dictionary<K2, string>>();
	string m_prefix = string.Empty;
	string m_divider = string.Empty;

	public KeyCache( string prefix, string divider )
	{
		m_prefix = prefix;
		m_divider = divider;
	}

	public string GetKey( K1 input1, K2 input2 )
	{
		Dictionary<K2, string> inner1;
		// Inner dictionaries are created on first use of each outer input and never removed, so
		// the cache grows with every distinct combination requested.
		if ( !m_finalKeys.TryGetValue( input1, out inner1 ) )
		{
			inner1 = new Dictionary<K2, string>();
			m_finalKeys[input1] = inner1;
		}

		string fullKey;
		if ( !inner1.TryGetValue( input2, out fullKey ) )
		{
			fullKey = m_prefix + input1 + m_divider + input2;
			inner1[input2] = fullKey;
		}

		return fullKey;
	}
}

/// <summary>
/// Three-level version: with prefix ov: and divider : the inputs 13, cs and sf give ov:13:cs:sf,
/// built on first request and reused after.
/// </summary>
public class KeyCache<K1, K2, K3>
{
	Dictionary<K1, Dictionary<K2, Dictionary<K3, string>>> m_finalKeys = new Dictionary<K1, Dictionary<K2, Dictionary<K3, string>>>();
	string m_prefix = string.Empty;
	string m_divider = string.Empty;
	
	public KeyCache( string prefix, string divider )
	{
		m_prefix = prefix;
		m_divider = divider;
	}
	
	public string GetKey( K1 input1, K2 input2, K3 input3 )
	{
		Dictionary<K2, Dictionary<K3, string>> inner1;
		if ( !m_finalKeys.TryGetValue( input1, out inner1 ) )
		{
			inner1 = new Dictionary<K2, Dictionary<K3, string>>();
			m_finalKeys[input1] = inner1;
		}
		
		Dictionary<K3, string> inner2;
		if ( !inner1.TryGetValue( input2, out inner2 ) )
		{
			inner2 = new Dictionary<K3, string>();
			inner1[input2] = inner2;
		}

		string fullKey;
		if ( !inner2.TryGetValue( input3, out fullKey ) )
		{
			fullKey = m_prefix + input1 + m_divider + input2 + m_divider + input3;
			inner2[input3] = fullKey;
		}

		return fullKey;
	}
}
