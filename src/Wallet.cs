using System;
using MelriLor.Core.Storage;

/// <summary>
/// The balance of one currency in the profile, stored under Key. Add and Spend report to
/// EconomyTracking and raise the events; Spend refuses an amount above the balance. Saving is
/// left to the profile (SaveAll, or a QueueSave by the caller or a derived wallet).
/// </summary>
public class Wallet : IProfileDelegate
{
	public Wallet(Profile profile, Currency currency, string key, double defaultValue)
	{
		m_profile = profile;
		m_currency = currency;
		m_key = key;
		m_defaultValue = defaultValue;
		m_value = defaultValue;
		ViewedValue = defaultValue;
	}

	/// <summary>
	/// Raised after any change of the balance: Add, Spend, Set and loading.
	/// </summary>
	public event Action OnCurrencyChanged;

	/// <summary>
	/// Raised by Add with the amount added, before OnCurrencyChanged.
	/// </summary>
	public event Action<double> OnCurrencyAdded;

	public string Id { get { return "Wallet." + m_key; } }

	public Currency Currency { get { return m_currency; } }

	public string Key { get { return m_key; } }

	public virtual double Value
	{
		get { return m_value; }
		protected set { m_value = value; }
	}

	/// <summary>
	/// The balance last shown to the player, kept by the displays so they can count up from it.
	/// </summary>
	public double ViewedValue { get; set; }

	protected Profile Profile { get { return m_profile; } }

	public bool CanAfford(double amount)
	{
		return Value >= amount;
	}

	public void Add(double amount, EconomyTracking.Context context, string lteID = null)
	{
		Value += amount;

		EconomyTracking.CurrencyGained(m_currency, amount, Value, context, lteID);

		if (OnCurrencyAdded != null)
		{
			OnCurrencyAdded(amount);
		}
		RaiseCurrencyChanged();
	}

	/// <summary>
	/// Takes the amount off the balance and returns true, or returns false and changes nothing
	/// when the balance is too low.
	/// </summary>
	public bool Spend(double amount, EconomyTracking.Context context, string lteID = null)
	{
		if (!CanAfford(amount))
		{
			return false;
		}

		Value -= amount;

		EconomyTracking.CurrencySpent(m_currency, amount, Value, context, lteID);

		RaiseCurrencyChanged();
		return true;
	}

	/// <summary>
	/// Replaces the balance, e.g. on prestige or a tutorial top-up; not reported to tracking.
	/// </summary>
	public void Set(double value)
	{
		Value = value;
		RaiseCurrencyChanged();
	}

	public virtual void SaveProfile()
	{
		KeyValueStorage.SetValue(m_key, Value);
	}

	/// <summary>
	/// Reads the balance, or the default when the key is missing. A derived wallet that keeps its
	/// own value loads it first and then calls this, which also resets ViewedValue.
	/// </summary>
	public virtual void LoadProfile()
	{
		double value;
		if (KeyValueStorage.TryGetValue<double>(m_key, out value))
		{
			m_value = value;
		}
		else
		{
			m_value = m_defaultValue;
		}

		ViewedValue = Value;
		RaiseCurrencyChanged();
	}

	public void PostLoadProfile()
	{
	}

	private void RaiseCurrencyChanged()
	{
		if (OnCurrencyChanged != null)
		{
			OnCurrencyChanged();
		}
	}

	private readonly Profile m_profile;
	private readonly Currency m_currency;
	private readonly string m_key;
	private readonly double m_defaultValue;
	private double m_value;
}
