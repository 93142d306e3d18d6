using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrimex.Toolkit.Collections
{
	#region Collection of strongly typed objects

	/// <summary>
	/// Runs an action on every item that matches a test. Matches are copied to a separate list
	/// first, so the action may add to or remove from the source collection without breaking the
	/// enumeration.
	/// </summary>
	public static class DoActionPerItems<T>
	{
		public delegate void DoActionCallback(T item);

		public static void Execute(List<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			// FindAll returns a new list, so the action can change the source collection freely.
			List<T> itemsToRemove = collection.FindAll(match);
			foreach (T itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}

		/// <summary>
		/// Same contract for IList; matches are gathered by hand because the interface has no
		/// FindAll.
		/// </summary>
		public static void Execute(IList<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> itemsToRemove = new List<T>();
			foreach (T item in collection) if (match(item)) itemsToRemove.Add(item);
			foreach (T itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}

		public static void Execute(ICollection<T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> itemsToRemove = new List<T>();
			foreach (T item in collection) if (match(item)) itemsToRemove.Add(item);
			foreach (T itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}

		/// <summary>
		/// The test and the action see only the values; keys are never passed, so an action that
		/// must remove entries has to find the key itself.
		/// </summary>
		public static void Execute(IDictionary<string, T> collection, Predicate<T> match, DoActionCallback perform)
		{
			List<T> itemsToRemove = new List<T>();
			foreach (KeyValuePair<string, T> pair in collection) if (match(pair.Value)) itemsToRemove.Add(pair.Value);
			foreach (T itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}
	}

	#endregion

	#region Collection of loosely typed object

	/// <summary>
	/// Loosely typed counterpart. For non-generic dictionaries it tests and hands on keys, not
	/// values.
	/// </summary>
	public static class DoActionPerItems
	{
		public delegate void DoActionCallback(object key);

		public static void Execute(List<object> collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> itemsToRemove = collection.FindAll(match);
			foreach (object itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}

		public static void Execute(ICollection collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> itemsToRemove = new List<object>();
			foreach (object item in collection) if (match(item)) itemsToRemove.Add(item);
			foreach (object itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}

		public static void Execute(IDictionary collection, Predicate<object> match, DoActionCallback perform)
		{
			List<object> itemsToRemove = new List<object>();
			// Keys are copied before the action runs, so the action may remove entries by key.
			foreach (object key in collection.Keys) if (match(key)) itemsToRemove.Add(key);
			foreach (object itemToRemove in itemsToRemove) perform(itemToRemove);
			itemsToRemove.Clear();
		}
	}

	#endregion
}
