/*
 * Tests the queue's reader thread, its overflow dropping, the re-entry check, enabling and
 * disabling, draining, and handler failure. Each test gets fresh lists plus a Trace listener that
 * captures library output. The listener is added in the constructor and removed in Dispose. The
 * recording handler runs on the reader thread, so it and WaitFor share the _Items lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Torrimex.Toolkit.Collections.Tests
{
    /// <summary>
    /// Each test records what the handlers see and what the library writes to Trace.
    /// </summary>
    public class TsQueueTests : IDisposable
    {
        List<object> _Items = new List<object>();
        List<string> _Threads = new List<string>();
        /// <summary>
        /// Counts handler calls that carried no item.
        /// </summary>
        int _Empty;
        StringWriter _Trace = new StringWriter();
        TextWriterTraceListener _Listener;

        public TsQueueTests()
        {
            _Listener = new TextWriterTraceListener(_Trace);
            // Trace listeners are process-wide. Without the removal in Dispose, later tests would
            // keep writing into this writer.
            Trace.Listeners.Add(_Listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(_Listener);
        }

        TsQueue NewQueue()
        {
            TsQueue queue = new TsQueue("Reader", 4, ApartmentState.STA);
            queue.ItemDequeued += (sender, e) =>
            {
                lock (_Items)
                {
                    // Taking the lock matters because the test thread reads these lists while the
                    // reader thread appends to them.
                    if (!e.HasItem) { _Empty++; return; }
                    _Items.Add(e.Item);
                    _Threads.Add(Thread.CurrentThread.Name);
                }
            };
            return queue;
        }

        void WaitFor(int items)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 5000)
            {
                // Besides the item count, this also waits for at least one empty call before
                // returning.
                lock (_Items) if (_Items.Count >= items && _Empty > 0) return;
                Thread.Sleep(10);
            }
            // Gives up after five seconds rather than hanging the run.
            Assert.Fail("the reader did not deliver " + items + " items");
        }

        [Fact]
        public void ReaderRaisesEachItemInOrderThenAnEmptyQueueEvent()
        {
            using (TsQueue queue = NewQueue())
            {
                queue.Enabled = true;
                queue.Enqueue("a");
                queue.Enqueue("b");
                queue.Enqueue("c");
                WaitFor(3);
                lock (_Items)
                {
                    Assert.Equal(new object[] { "a", "b", "c" }, _Items);
                    Assert.All(_Threads, name => Assert.Equal(queue.ThreadName, name));
                }
                // This is the line ThreadMonitor.LogThreadID writes for a thread named "Reader".
                Assert.Contains("Thread 'Reader' started", _Trace.ToString());
            }
        }

        [Fact]
        public void FullQueueDropsUpToSkipOfTheOldest()
        {
            TsQueue queue = new TsQueue("Reader", 4, 3, ApartmentState.STA, 2, ThreadPriority.Normal);
            // The queue is never enabled, so nothing drains it. After four enqueues only 3 and 4
            // remain, meaning the oldest two were dropped.
            for (int i = 1; i <= 4; i++) queue.Enqueue(i);
            Assert.Equal(new object[] { 3, 4 }, queue.ToArray());

            // Here one item is held, so only 1 can be dropped and 2 is left.
            queue = new TsQueue("Reader", 1, 1, ApartmentState.STA, 5, ThreadPriority.Normal);
            queue.Enqueue(1);
            queue.Enqueue(2);
            Assert.Equal(new object[] { 2 }, queue.ToArray());
        }

        [Fact]
        public void ReaderCannotEnqueueOnItsOwnQueueWhenChecked()
        {
            using (TsQueue queue = NewQueue())
            {
                Exception refused = null;
                queue.ItemDequeued += (sender, e) =>
                {
                    if ("first".Equals(e.Item))
                    {
                        // Enqueue with true is expected to throw when called from the reader
                        // thread itself. The exception is caught so the test can check it.
                        try { queue.Enqueue("second", true); }
                        catch (Exception ex) { refused = ex; }
                    }
                };
                queue.Enabled = true;
                queue.Enqueue("first", true);
                WaitFor(1);
                Assert.NotNull(refused);
                // The refused "second" never reached the queue.
                Assert.Empty(queue);
                lock (_Items) Assert.Equal(new object[] { "first" }, _Items);
            }
        }

        [Fact]
        public void DisableStopsTheReaderEnableRestartsItAndDisposeDropsHandlers()
        {
            TsQueue queue = NewQueue();
            queue.Enabled = true;
            queue.Enqueue("a");
            WaitFor(1);

            queue.Enabled = false;
            Assert.False(queue.Enabled);
            // While disabled, the item stays queued and no handler runs.
            queue.Enqueue("b");
            Assert.Single(queue);

            queue.Enabled = true;
            // Re-enabling delivers the waiting "b".
            WaitFor(2);
            lock (_Items) Assert.Equal(new object[] { "a", "b" }, _Items);

            queue.Dispose();
            Assert.False(queue.Enabled);
            queue.Enqueue("c");
            queue.ProcessRemaining();
            // After Dispose, "c" is drained without reaching any handler, so the count stays at 2.
            Assert.Empty(queue);
            lock (_Items) Assert.Equal(2, _Items.Count);
        }

        [Fact]
        public void ProcessRemainingDrainsOnTheCallingThreadOnlyWhileDisabled()
        {
            using (TsQueue queue = NewQueue())
            {
                queue.Enqueue("a");
                queue.Enqueue("b");
                // While disabled, the handlers run synchronously on this thread. That is why no
                // WaitFor or lock is needed on the next lines.
                queue.ProcessRemaining();
                Assert.Equal(new object[] { "a", "b" }, _Items);
                Assert.Equal(new string[] { Thread.CurrentThread.Name, Thread.CurrentThread.Name }, _Threads);
                // A second call on the empty queue is expected to do nothing.
                queue.ProcessRemaining();

                queue.Enabled = true;
                queue.Enqueue("c");
                WaitFor(3);
                Assert.Throws<InvalidOperationException>(() => queue.ProcessRemaining());
            }
        }

        [Fact]
        public void FailingHandlerIsPublishedAndTheReaderGoesOn()
        {
            using (TsQueue queue = NewQueue())
            {
                // The recording handler was added first, so it still records "bad" before this one
                // throws.
                queue.ItemDequeued += (sender, e) => { if ("bad".Equals(e.Item)) throw new ApplicationException("handler failed"); };
                queue.Enabled = true;
                queue.Enqueue("bad");
                queue.Enqueue("good");
                WaitFor(2);
                lock (_Items) Assert.Equal(new object[] { "bad", "good" }, _Items);
                // This is the text Exception.ToString gives, which ExceptionManager.Publish writes
                // as a Trace error.
                Assert.Contains("System.ApplicationException: handler failed", _Trace.ToString());
            }
        }
    }
}
