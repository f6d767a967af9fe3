/*
 * Struct enumerators that walk a List and yield only the items for which a predicate, given one or
 * two extra arguments, returns true. Each struct is its own enumerable. foreach calls the public
 * GetEnumerator, which returns a fresh copy positioned before the first item, so the value being
 * enumerated keeps its own position. The interface versions box that copy.
 */
using System.Collections.Generic;

public struct PredicateEnumerator<T, P1> : System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerator<T>
{
	readonly List<T> m_collection;
    readonly System.Func<T, P1, bool> m_predicate;
    readonly P1 m_p1;
	/// <summary>
	/// One-based position of the current item, with 0 meaning before the first item; Current reads
	/// m_collection[m_index - 1].
	/// </summary>
	int m_index;

	public PredicateEnumerator (List<T> collection, System.Func<T, P1, bool> predicate, P1 p1)
	{
		m_collection = collection;
        m_predicate = predicate;
        m_p1 = p1;
		m_index = 0;
	}

	public PredicateEnumerator<T, P1> GetEnumerator ()
	{
		var result = new PredicateEnumerator<T, P1>(m_collection, m_predicate, m_p1);
		return result;
	}

	System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator ()
	{
		return GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
	{
		return GetEnumerator();
	}

	public T Current
	{
		get 
		{ 
			// Before the first MoveNext, or with no list, this logs an error and returns
			// default(T).
			if (m_collection == null || 
				m_index == 0)
			{
				DKCLog.Error("Accessed uninitialised enumerator");
				return default(T);
			}

			return m_collection[m_index - 1]; 
		}
	}

	object System.Collections.IEnumerator.Current
	{
		get { return Current; }
	}

	/// <summary>
	/// Steps past items until one matches or the end is passed. Over [a, b, c] with only c
	/// matching, the first call moves m_index through 1, 2 and 3 and returns true with Current c.
	/// The next call reaches 4, past Count 3, and returns false. A null list gives false at once.
	/// </summary>
	public bool MoveNext ()
	{
		bool result = true;

		do
		{
			m_index++;
			result = (m_collection != null && m_index <= m_collection.Count);
		}
		while (result && !m_predicate(m_collection[m_index - 1], m_p1));

		return result;
	}

	public void Reset ()
	{
		m_index = 0;
	}

	public void Dispose ()
	{
	}
}

/// <summary>
/// Allocation-free enumerator over a List that yields only items for which predicate(item, p1, p2)
/// is true.
/// </summary>
public struct PredicateEnumerator<T, P1, P2> : System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerator<T>
{
	readonly List<T> m_collection;
	readonly System.Func<T, P1, P2, bool> m_predicate;
	readonly P1 m_p1;
	readonly P2 m_p2;
	int m_index;

	public PredicateEnumerator (List<T> collection, System.Func<T, P1, P2, bool> predicate, P1 p1, P2 p2)
	{
		m_collection = collection;
		m_predicate = predicate;
		m_p1 = p1;
		m_p2 = p2;
		m_index = 0;
	}

	public PredicateEnumerator<T, P1, P2> GetEnumerator ()
	{
		return new PredicateEnumerator<T, P1, P2>(m_collection, m_predicate, m_p1, m_p2);
	}

	System.Collections.Generic.IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator ()
	{
		return GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
	{
		return GetEnumerator();
	}

	public T Current
	{
		get
		{
			if (m_collection == null || m_index == 0)
			{
				DKCLog.Error("Accessed uninitialised enumerator");
				return default(T);
			}

			return m_collection[m_index - 1];
		}
	}

	object System.Collections.IEnumerator.Current
	{
		get { return Current; }
	}

	/// <summary>
	/// Steps the same way as the one-argument version, passing both extra arguments to the
	/// predicate.
	/// </summary>
	public bool MoveNext ()
	{
		bool result = true;

		do
		{
			m_index++;
			result = (m_collection != null && m_index <= m_collection.Count);
		}
		while (result && !m_predicate(m_collection[m_index - 1], m_p1, m_p2));

		return result;
	}

	public void Reset ()
	{
		m_index = 0;
	}

	public void Dispose ()
	{
	}
}
