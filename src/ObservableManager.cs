using System.Collections.Generic;
using UnityEngine;
using Clicker.Core;

/// <summary>
/// Add this class to a collection (monobehaviour)
/// </summary>
public class ObservableManager<S, T> : SingletonInstance<S> where S : MonoBehaviour
{
	/// <summary>
	/// Plain list with no duplicate check: registering twice keeps two entries, and Deregister
	/// removes only one of them.
	/// </summary>
	protected List<T> m_observables = new List<T>();

	/// <summary>
	/// Register a monobehaviour with a collection
	/// </summary>
	/// <param name="observable"></param>
	public void Register(T observable)
	{
		m_observables.Add(observable);
	}

	/// <summary>
	/// Deregister a monobehaviour from a collection
	/// </summary>
	/// <param name="observable"></param>
	public void Deregister(T observable)
	{
		m_observables.Remove(observable);
	}
}
