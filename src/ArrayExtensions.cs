using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Adds helper functions to arrays, lists and enumerators.
/// </summary>
public static class ArrayExtensions {

	#region Array Extensions
	/// <summary>
	/// Casts the arrays items to the given type.
	/// </summary>
	public static T[] Cast<T>(this Array values) {
		// Each unboxing cast throws InvalidCastException when an item is not a T.
		var result = new T[values.Length];
		for (int i = 0; i < values.Length; ++i) {
			result[i] = (T)values.GetValue(i);
		}
		return result;
	}

	/// <summary>
	/// Returns true if any of the arrays items are equal to the given item.
	/// </summary>
	public static bool Contains<T>(this T[] values, T element) {
		for (int i = 0; i < values.Length; ++i) {
			var item = values[i];
			// A null item matches only a null element, and Equals is never called on a null item.
			if (item != null && item.Equals(element)) {
				return true;
			} else if (item == null && element == null) {
				return true;
			} else if (item == null) {
				continue;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns a random item from array.
	/// </summary>
	public static T GetRandom<T>(this T[] values) {
		// Null or empty input gives default(T) instead of throwing.
		if (values == null || values.Length == 0) return default(T);
		// Integer Random.Range excludes the max, so a length of 4 yields an index from 0 to 3.
		var index = UnityEngine.Random.Range(0, values.Length);
		return values[index];
	}

	/// <summary>
	/// Shuffles an array using the Knuth-Fisher-Yates algorithm.
	/// </summary>
	public static void Shuffle<T>(this T[] values) {
		Shuffle(values, 0, values.Length);
	}

	/// <summary>
	/// Shuffles an array using the Knuth-Fisher-Yates algorithm.
	/// http://www.geeks3d.com/20100909/shader-library-shuffle-algorithm-in-glsl/
	/// </summary>
	public static void Shuffle<T>(T[] values, int index, int length) {
		// Fisher-Yates Shuffle (Knuth Shuffle)
		var imax = Mathf.Min(values.Length, index + length);
		// imax clamps the span to the array end, e.g. Length 10, index 8, length 5 gives imax 10,
		// so only slots 8 and 9 move.
		for (int i = index; i < imax; ++i) {
			//randomize a number between i and (values.length - 1)
			var item = values[i];
			// j runs from i to imax - 1, so an item may stay in place and slots outside the span
			// are never touched.
			var j = UnityEngine.Random.Range(i, imax);
			values[i] = values[j];
			values[j] = item;
		}
	}

	/// <summary>
	/// Sets every item in the array to the value given.
	/// </summary>
	public static void Set<T>(this T[] values, T value) {
		for (int i = 0; i < values.Length; ++i) {
			values[i] = value;
		}
	}

	/// <summary>
	/// Returns the last element in the array.
	/// </summary>
	public static T Last<T>(this T[] values) {
		// Throws on an empty array, unlike RemoveLast on a list.
		return values[values.Length - 1];
	}
	#endregion

	#region List Extensions
	/// <summary>
	/// Shuffles the contents of the list.
	/// </summary>
	public static void Shuffle<T>(this List<T> list) {
		// Fisher-Yates Shuffle (Knuth Shuffle)
		for (int i = 0; i < list.Count; ++i) {
			// randomize a number between i and (list.Count - 1)
			var item = list[i];
			// j never picks a slot before i, because those slots already hold their final items.
			var j = UnityEngine.Random.Range(i, list.Count);
			list[i] = list[j];
			list[j] = item;
		}
	}

	/// <summary>
	/// Removes all items in the list from the parent list.
	/// </summary>
	public static void RemoveRange<T>(this List<T> list, List<T> items) {
		for (int i = 0; i < items.Count; ++i) {
			var item = items[i];
			// List.Remove drops only the first equal item, so each entry in items removes one
			// occurrence.
			list.Remove(item);
		}
	}

	/// <summary>
	/// Removes the object from the list that matches the predicate.
	/// </summary>
	public static List<T> RemoveIf<T>(this List<T> list, Predicate<T> pred) {
		// Matches are collected first so the list is not changed while it is walked by index.
		var removed = new List<T>();
		for (int i = 0; i < list.Count; ++i) {
			var item = list[i];
			if (pred.Invoke(item)) {
				removed.Add(item);
			}
		}
		list.RemoveRange(removed);
		// The caller gets back exactly the items that were removed.
		return removed;
	}

	/// <summary>
	/// Returns the index of the item the matches the given predicate.
	/// </summary>
	public static int IndexOf<T, T2>(this List<T> values, Func<T, T2, bool> pred, T2 match) {
		// A null list counts as not found.
		if (values == null) return -1;
		for (int i = 0; i < values.Count; ++i) {
			if (pred.Invoke(values[i], match)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first item that matches the given predicate.
	/// </summary>
	public static T Find<T, T2>(this List<T> values, Func<T, T2, bool> pred, T2 match) {
		int index = values.IndexOf(pred, match);
		// With no match default(T) is returned, which looks the same as a stored default value.
		if (index >= 0) return values[index];
		else return default(T);
	}

	/// <summary>
	/// Returns a random item from the list.
	/// </summary>
	public static T GetRandom<T>(this List<T> values) {
		// Null or empty input gives default(T) instead of throwing.
		if (values == null || values.Count == 0) return default(T);
		var index = UnityEngine.Random.Range(0, values.Count);
		return values[index];
	}

	/// <summary>
	/// Removes a random item from the list.
	/// </summary>
	public static T RemoveRandom<T>(this List<T> values) {
		if (values == null || values.Count == 0) return default(T);
		var index = UnityEngine.Random.Range(0, values.Count);
		var item = values[index];
		// RemoveAt shifts every later item down by one.
		values.RemoveAt(index);
		return item;
	}

	/// <summary>
	/// Removes the last item from the list, and returns it.
	/// Returns default(T) if their are no items.
	/// </summary>
	public static T RemoveLast<T>(this List<T> values) {
		// An empty list gives default(T) instead of throwing.
		if (values.Count > 0) {
			var item = values[values.Count - 1];
			values.RemoveAt(values.Count - 1);
			return item;
		} else return default(T);
	}

	/// <summary>
	/// Returns the last item in the list.
	/// </summary>
	public static T Last<T>(this List<T> values) {
		// Throws on an empty list, unlike RemoveLast.
		return values[values.Count - 1];
	}

	/// <summary>
	/// Returns the number of items that match the given
	/// predicate.
	/// </summary>
	public static int CountIf<T>(this List<T> values, Predicate<T> pred) {
		int count = 0;
		for (int i = 0; i < values.Count; ++i) {
			if (pred.Invoke(values[i])) {
				++count;
			}
		}
		return count;
	}

	/// <summary>
	/// Converts the list contents into a pretty string.
	/// </summary>
	public static string Stringify<T>(this List<T> values, Func<T, string> toString = null) {
		if (values == null) return "null";

		var builder = new StringBuilder("[");
		for (int i = 0; i < values.Count; ++i) {
			if (toString == null) {
				builder.Append(values[i].ToString());
			} else {
				builder.Append(toString(values[i]));
			}

			// The separator goes only between items, so three items give "[a, b, c]".
			if (i + 1 < values.Count) {
				builder.Append(", ");
			}
		}
		return builder.Append("]").ToString();
	}
	#endregion

	#region Enumerator Extensions
	/// <summary>
	/// Returns the number of items that match the predicate.
	/// </summary>
	public static int Count<T>(this PredicateEnumerator<T> enumerator) {
		int count = 0;
		while (enumerator.MoveNext()) {
			++count;
		}
		return count;
	}
	/// <summary>
	/// Returns the number of items that match the predicate.
	/// </summary>
	public static int Count<T>(this PredicateArrayEnumerator<T> enumerator) {
		int count = 0;
		while (enumerator.MoveNext()) {
			++count;
		}
		return count;
	}
	/// <summary>
	/// Returns the number of items that match the predicate.
	/// </summary>
	public static int Count<T, P1>(this PredicateEnumerator<T, P1> enumerator) {
		int count = 0;
		while (enumerator.MoveNext()) {
			++count;
		}
		return count;
	}
	/// <summary>
	/// Returns the number of items that match the predicate.
	/// </summary>
	public static int Count<T, P1, P2>(this PredicateEnumerator<T, P1, P2> enumerator) {
		int count = 0;
		while (enumerator.MoveNext()) {
			++count;
		}
		return count;
	}
	/// <summary>
	/// Returns the first item that matches the predicate,
	/// or default if there are none.
	/// </summary>
	public static T First<T>(this PredicateEnumerator<T> enumerator) {
		var e = enumerator.GetEnumerator();
		// Only the first match is pulled, so later items are never tested.
		if (e.MoveNext()) {
			return e.Current;
		}
		return default(T);
	}
	/// <summary>
	/// Returns the first item that matches the predicate,
	/// or default if there are none.
	/// </summary>
	public static T First<T, P1>(this PredicateEnumerator<T, P1> enumerator) {
		var e = enumerator.GetEnumerator();
		if (e.MoveNext()) {
			return e.Current;
		}
		return default(T);
	}
	/// <summary>
	/// Returns the first item that matches the predicate,
	/// or default if there are none.
	/// </summary>
	public static T First<T, P1, P2>(this PredicateEnumerator<T, P1, P2> enumerator) {
		var e = enumerator.GetEnumerator();
		if (e.MoveNext()) {
			return e.Current;
		}
		return default(T);
	}
	#endregion
}
