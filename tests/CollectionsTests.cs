/*
 * Checks RemoveItems and both forms of DoActionPerItems against lists, sets, dictionaries and
 * non-generic collections. Each check confirms that every match is handled exactly once, even when
 * the action changes the collection being walked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xunit;

namespace Torrimex.Toolkit.Collections.Tests
{
	public class CollectionsTests
	{
		[Fact]
		public void RemoveItemsRemovesEveryMatchAndEveryMatchingEntry()
		{
			// The value 2 appears three times, two of them adjacent. Every copy must go, which
			// leaves 1 and 3.
			List<int> list = new List<int> { 1, 2, 2, 3, 2 };
			RemoveItems<int>.Execute(list, x => x == 2);
			Assert.Equal(new[] { 1, 3 }, list);

			Dictionary<string, int> dictionary = new Dictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 2 } };
			// For a dictionary the predicate is tested against values. Keys "b" and "c" both hold
			// 2, so both entries are removed.
			RemoveItems<int>.Execute(dictionary, x => x == 2);
			Assert.Equal(new[] { "a" }, dictionary.Keys);
		}

		[Fact]
		public void TypedActionRunsOncePerMatchAndMayChangeTheSource()
		{
			List<int> list = new List<int> { 1, 2, 3, 4 };
			DoActionPerItems<int>.Execute(list, x => x % 2 == 0, x => list.Remove(x));
			Assert.Equal(new[] { 1, 3 }, list);

			IList<int> ilist = new List<int> { 1, 2, 3 };
			// Only the original 2 and 3 match, so 20 and 30 are added once each. If added items
			// were visited too, 20 would match and add 200.
			DoActionPerItems<int>.Execute(ilist, x => x > 1, x => ilist.Add(x * 10));
			Assert.Equal(new[] { 1, 2, 3, 20, 30 }, ilist);

			ICollection<int> set = new HashSet<int> { 1, 2, 3 };
			DoActionPerItems<int>.Execute(set, x => x != 2, x => set.Remove(x));
			// The action removes the current element from the set during the walk. 1 and 3 go and
			// only 2 remains.
			Assert.Equal(new[] { 2 }, set);

			Dictionary<string, int> dictionary = new Dictionary<string, int> { { "a", 1 }, { "b", 2 }, { "c", 3 } };
			List<int> seen = new List<int>();
			// The added entries "n2" and "n3" also hold values above 1, yet seen stays 2, 3. That
			// shows new entries are not visited. The count is then 3 + 2 = 5.
			DoActionPerItems<int>.Execute(dictionary, x => x > 1, x => { seen.Add(x); dictionary.Add("n" + x, x); });
			Assert.Equal(new[] { 2, 3 }, seen);
			Assert.Equal(5, dictionary.Count);
		}

		[Fact]
		public void LooseActionRunsOncePerMatchAndMayRemoveDictionaryEntriesByKey()
		{
			List<object> list = new List<object> { "a", 1, "b" };
			DoActionPerItems.Execute(list, x => x is string, x => list.Remove(x));
			Assert.Equal(new object[] { 1 }, list);

			ArrayList arrayList = new ArrayList { 1, 2, 3 };
			DoActionPerItems.Execute(arrayList, x => (int)x > 1, x => arrayList.Remove(x));
			Assert.Equal(new object[] { 1 }, arrayList.ToArray());

			Hashtable table = new Hashtable { { "keep", 1 }, { "drop1", 2 }, { "drop2", 3 } };
			// For a Hashtable the untyped form passes keys, which is why the predicate casts to
			// string and the action can call Remove directly.
			DoActionPerItems.Execute(table, x => ((string)x).StartsWith("drop"), x => table.Remove(x));
			Assert.Equal(new object[] { "keep" }, new ArrayList(table.Keys).ToArray());
		}
	}
}
