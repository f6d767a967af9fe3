/*
 * Filters a List<T> or an array lazily, so that only elements matching a predicate are yielded.
 * Each filter is a mutable struct that acts as both the enumerable and its own enumerator. A
 * foreach loop binds to the public GetEnumerator, which returns a struct rather than an interface,
 * so each loop gets a fresh copy at index zero and no interface call is made. The explicit
 * interface members route to the same methods. The list version logs a warning when it is reached
 * that way.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Prediacte enumerator.
/// Allows repeated/layered filtering of lists, or arrays; Purley exists as a duck typed LINQ Where.
/// Not thread safe, optimised for speed.
/// Local use....
/// </summary>
public struct PredicateEnumerator<T> : IEnumerable<T>, IEnumerator<T>
{
    private readonly List<T>    m_collection;
    private readonly Predicate<T> m_predicate;
    /// <summary>
    /// One-based cursor. Zero means before the first element, and a value of n means the current
    /// match sits at position n - 1.
    /// </summary>
    private int m_index;

	//--------------------------------------------------------------------
	public PredicateEnumerator(List<T> collection, Predicate<T> predicate)
	{
		m_collection		= collection;
		m_predicate			= predicate;
		m_index				= 0;
	}

	//--------------------------------------------------------------------
	public PredicateEnumerator<T> GetEnumerator()
    {
        // A new struct is built instead of returning this, so iterating never moves the cursor
        // held by the caller's copy.
        PredicateEnumerator<T> e = new PredicateEnumerator<T>(m_collection, m_predicate);
		return e;
    }

	//--------------------------------------------------------------------
	public T Current
	{ 
		get 
		{
			// Before the first MoveNext, or with no list, this logs an error and yields default(T)
			// instead of indexing.
			if(m_collection == null || m_index == 0)
			{
				DKCLog.Error("Accessed uninitialised enumerator");
				return default(T);
			}

			return m_collection[m_index - 1];
		}
	}

	//--------------------------------------------------------------------
	public bool MoveNext()
	{
		bool isValid = true;

		// prepare for collections or arrays with non-matching predicate
		do
		{
			m_index ++; 
			// Past the end the predicate is not called and the loop stops with false. Example:
			// list {1, 2, 3, 4} with an even test. The first call checks cursor 1 (value 1,
			// rejected), then cursor 2 (value 2, accepted), and returns true. Current then reads
			// position 1, which is 2.
			isValid = m_collection != null && m_index <= m_collection.Count;
		}
		while(isValid && !m_predicate(m_collection[m_index - 1]));

		return isValid;
	}

	//--------------------------------------------------------------------
	public void Reset()
	{
		// Puts the cursor back before the first element, so the next MoveNext rescans from the
		// start.
		m_index = 0;
	}

	//--------------------------------------------------------------------
	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		// Reaching the struct through the interface boxes it, and the warning flags that path.
		DKCLog.Warning("Accessed PredicateEnumerator using the IEnumerable<T> interface!");
		return GetEnumerator();
	}

	//--------------------------------------------------------------------
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		DKCLog.Warning("Accessed PredicateEnumerator using the IEnumerable interface!");
		return GetEnumerator();
	}

	//--------------------------------------------------------------------
	object System.Collections.IEnumerator.Current
	{
		get 
		{ 
			DKCLog.Warning("Accessed PredicateEnumerator using the IEnumerator interface!");
			return Current; 
		}
	}

	//--------------------------------------------------------------------
	public void Dispose(){}
}


/// <summary>
/// Prediacte array enumerator.
/// </summary>
public struct PredicateArrayEnumerator<T> : IEnumerable<T>, IEnumerator<T>
{
    private readonly T[]        m_collection;
    private readonly Predicate<T> m_predicate;
    private int m_index;

	//--------------------------------------------------------------------
	public PredicateArrayEnumerator(T[] collection, Predicate<T> predicate)
	{
		m_collection		= collection;
		m_predicate			= predicate;
		m_index				= 0;
	}

	//--------------------------------------------------------------------
	public PredicateArrayEnumerator<T> GetEnumerator()
    {
        PredicateArrayEnumerator<T> e = new PredicateArrayEnumerator<T>(m_collection, m_predicate);
		return e;
    }

	//--------------------------------------------------------------------
	public T Current
	{ 
		get 
		{
			if(m_collection == null || m_index == 0)
			{
				DKCLog.Error("Accessed uninitialised enumerator");
				return default(T);
			}

			return m_collection[m_index - 1];
		}
	}

	//--------------------------------------------------------------------
	public bool MoveNext()
	{
		bool isValid = true;

		// prepare for collections or arrays with non-matching predicate
		do
		{
			m_index ++; 
			// Same scan as the list version, bounded by the array Length instead of Count.
			isValid = m_collection != null && m_index <= m_collection.Length;
		}
		while(isValid && !m_predicate(m_collection[m_index - 1]));

		return isValid;
	}

	//--------------------------------------------------------------------
	public void Reset()
	{
		m_index = 0;
	}

	//--------------------------------------------------------------------
	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		// Unlike the list version, no warning is logged on this path.
		return GetEnumerator();
	}

	//--------------------------------------------------------------------
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	//--------------------------------------------------------------------
	object System.Collections.IEnumerator.Current
	{
		get 
		{ 
			return Current; 
		}
	}

	//--------------------------------------------------------------------
	public void Dispose(){}
}
