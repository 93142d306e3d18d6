/*
 * Runs a callback on each element of a collection that satisfies a predicate. A generic class
 * handles typed lists, collections and string-keyed dictionaries, and a non-generic class handles
 * object lists, ICollection and IDictionary. Each Execute overload first copies the matches into
 * its own list and only then calls the callback on them. The callback therefore runs after
 * enumeration of the source has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrimex.Toolkit.Collections
{
	#region Collection of strongly typed objects

	public static class DoActionPerItems<T>
	{
		public delegate void DoActionCallback(T item);

		/// <summary>
		/// List.FindAll returns a new list, so the callback may add to or remove from the source
		/// list without breaking an enumeration in progress.
		/// </summary>
		public static void Execute(List<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> matchingItems = collection.FindAll(match);
			foreach (T matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}

		public static void Execute(IList<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> matchingItems = new List<T>();
			// Every item is tested before any callback runs, so the callback can change the
			// collection: changing it inside this loop would make the enumerator throw
			// InvalidOperationException.
			foreach (T item in collection) if (match(item)) matchingItems.Add(item);
			foreach (T matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}

		public static void Execute(ICollection<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> matchingItems = new List<T>();
			foreach (T item in collection) if (match(item)) matchingItems.Add(item);
			foreach (T matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}

		/// <summary>
		/// Tests and passes the values, never the keys; with three entries of which two values
		/// match, the callback runs twice.
		/// </summary>
		public static void Execute(IDictionary<string, T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> matchingItems = new List<T>();
			foreach (KeyValuePair<string, T> pair in collection) if (match(pair.Value)) matchingItems.Add(pair.Value);
			foreach (T matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}
	}

	#endregion

	#region Collection of loosely typed object

	public static class DoActionPerItems
	{
		public delegate void DoActionCallback(object item);

		public static void Execute(List<object> collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> matchingItems = collection.FindAll(match);
			foreach (object matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}

		public static void Execute(ICollection collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> matchingItems = new List<object>();
			foreach (object item in collection) if (match(item)) matchingItems.Add(item);
			foreach (object matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}

		/// <summary>
		/// Unlike the generic dictionary overload, this one tests and passes the keys, not the
		/// values.
		/// </summary>
		public static void Execute(IDictionary collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> matchingItems = new List<object>();
			foreach (object key in collection.Keys) if (match(key)) matchingItems.Add(key);
			foreach (object matchingItem in matchingItems) perform(matchingItem);
			matchingItems.Clear();
		}
	}

	#endregion
}
