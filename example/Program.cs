/*
 * Runs the library's queue and its two collection helpers on sample data and prints what each one
 * leaves behind. The countdown is sized to the number of strings, and only handler calls that
 * carry an item signal it. That lets Main block until the reader thread has printed every string.
 * Only then does the using block dispose the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Torrimex.Toolkit.Collections;

namespace Example
{
    /// <summary>
    /// Uses each class of the library once, as a caller would.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            string[] items = { "one", "two", "three" };
            using (CountdownEvent seen = new CountdownEvent(items.Length))
            using (TsQueue queue = new TsQueue(16))
            {
                queue.ItemDequeued += (sender, e) =>
                {
                    // Calls with no item must not signal. Otherwise the countdown could reach zero
                    // before all three strings are printed, or be signalled past zero, which
                    // throws.
                    if (!e.HasItem) return;
                    Console.WriteLine("dequeued {0} on thread '{1}'", e.Item, Thread.CurrentThread.Name);
                    seen.Signal();
                };
                queue.Enabled = true;
                foreach (string item in items) queue.Enqueue(item);
                // Without this wait, leaving the using block could dispose the queue before the
                // reader had printed everything.
                seen.Wait();
            }

            List<int> numbers = new List<int> { 1, 2, 3, 4, 5, 6 };
            Console.WriteLine("before RemoveItems: {0}", string.Join(", ", numbers));
            // The even values 2, 4 and 6 are removed, so the list prints as 1, 3, 5.
            RemoveItems<int>.Execute(numbers, n => n % 2 == 0);
            Console.WriteLine("after removing even numbers: {0}", string.Join(", ", numbers));

            Hashtable table = new Hashtable { { "apple", 1 }, { "avocado", 2 }, { "banana", 3 } };
            Console.WriteLine("before DoActionPerItems: {0}", string.Join(", ", new ArrayList(table.Keys).ToArray()));
            // The action removes the current key from the same table being walked. "apple" and
            // "avocado" go, and only "banana" is left.
            DoActionPerItems.Execute(table, key => ((string)key).StartsWith("a"), key => table.Remove(key));
            Console.WriteLine("after removing keys starting with 'a': {0}", string.Join(", ", new ArrayList(table.Keys).ToArray()));
        }
    }
}
