/*
 * Removes from a collection each element that satisfies a predicate by first gathering the matches
 * and then removing them, so the source is never modified while it is being enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrimex.Toolkit.Collections
{
	#region Collection of strongly typed objects

	public static class RemoveItems<T>
	{
		public static void Execute(ICollection<T> collection, Predicate<T> match)
		{
			List<T> itemsToRemove = new List<T>();
			foreach (T item in collection) if (match(item)) itemsToRemove.Add(item);
            // Each gathered element costs one Remove call, so two equal matching elements lead to
            // two removals.
            foreach (T itemToRemove in itemsToRemove) collection.Remove(itemToRemove);
			itemsToRemove.Clear();
		}

		public static void Execute(IDictionary<string, T> collection, Predicate<T> match)
		{
			List<KeyValuePair<string,  T>> itemsToRemove = new List<KeyValuePair<string,T>>();
			foreach (KeyValuePair<string, T> pair in collection) if (match(pair.Value)) itemsToRemove.Add(pair);
            // Calls the Remove that takes the whole key/value pair, not the key-only Remove.
            foreach (KeyValuePair<string, T> itemToRemove in itemsToRemove) collection.Remove(itemToRemove);
			itemsToRemove.Clear();
		}
	}

	#endregion
}
