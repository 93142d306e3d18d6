/*
 * Turns the non-generic Queue into a producer/consumer queue with its own background reader
 * thread. Enqueue adds under SyncRoot and pulses it, and the reader loop in Run calls Dequeue,
 * which waits on SyncRoot while the queue is empty and enabled. Run raises ItemDequeued for each
 * item taken. Enabled starts or stops the reader, and ProcessRemaining drains leftovers on the
 * calling thread once it is stopped. An optional maximum length makes Enqueue drop the oldest
 * items.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

using Torrimex.Navsuite.Common;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Toolkit.Collections
{
    public class TsQueue : Queue, IDisposable
    {
        public delegate void ItemDequeuedEventHandler(object sender, ItemDequeuedEventArgs e);
        ItemDequeuedEventHandler _ItemDequeued;

        public event ItemDequeuedEventHandler ItemDequeued
        {
            [MethodImpl(MethodImplOptions.Synchronized)] add { _ItemDequeued += value; }
            [MethodImpl(MethodImplOptions.Synchronized)] remove { _ItemDequeued -= value; }
        }

        Thread _Reader;

        bool _Run;

        string _ThreadName;
        ApartmentState _ApartmentState;
        ThreadPriority _ThreadPriority;

        bool _Disposed;

        int _MaxLength;
        int _Skip;

        public TsQueue(int size) : this("TsQueue", size, ApartmentState.STA) { }

        public TsQueue(string threadName, int initialSize, ApartmentState apartmentState) : this(threadName, initialSize, int.MaxValue, apartmentState, 1, ThreadPriority.Normal) { }
        
        public TsQueue(string threadName, int initialSize, int maxSize, ApartmentState apartmentState, int skip, ThreadPriority threadPriority) : base(initialSize)
        {
            _ThreadName = threadName;

            _MaxLength = maxSize;
            _Skip = skip;

            _ApartmentState = apartmentState;
            _ThreadPriority = threadPriority;
        }

		public string ThreadName
		{
			get { return _ThreadName; }
		}

        public bool OnDequeueThread
        {
            get { return _Reader == Thread.CurrentThread; }
        }

        public override void Enqueue(object o)
        {
            lock(this.SyncRoot)
            {
                // Only at exactly the maximum are the oldest _Skip items dropped; with maximum 3
                // and skip 1, a fourth Enqueue drops one item and leaves three. A skip of zero or
                // less drops nothing, so the queue then grows past the maximum.
                if(Count == _MaxLength)
                {
                    int skip = _Skip;
                    while(Count > 0 && skip-- > 0)
                    {
                        base.Dequeue();
                    }
                }
                base.Enqueue(o);
                // Wakes the reader if it is blocked in Monitor.Wait inside Dequeue.
                Monitor.Pulse(SyncRoot);
            }
        }

        public void Enqueue(object o, bool checkCallingThread)
        {
            // Throws when called from the reader thread itself, including from an ItemDequeued
            // handler.
            if (checkCallingThread && this.OnDequeueThread) throw new Exception("The calling thread cannot be the same as the dequeueing thread");
            Enqueue(o);
        }

        public override object Dequeue()
        {
            lock(this.SyncRoot)
            {
                // While empty and enabled, signals handlers with an item-less event and then
                // waits; Monitor.Wait releases the lock so Enqueue can add. That event runs while
                // SyncRoot is held, so a blocking handler also blocks producers. When disabled
                // nothing waits, and base.Dequeue on an empty queue throws
                // InvalidOperationException.
                if(Count == 0 && Enabled)
                {
                    OnItemDequeued(ItemDequeuedEventArgs.EmptyQueue);
                    Monitor.Wait(this.SyncRoot);
                }
                return base.Dequeue();
            }
        }

        public bool Enabled
        {
            get { return _Reader != null && _Reader.IsAlive; }
            set
            {
                if (value)
                {
                    // A second true while a reader exists does nothing, so only one reader thread
                    // is created this way.
                    if (_Reader == null)
                    {
                        _Run = true;
                        _Reader = new Thread(new ThreadStart(Run));
                        _Reader.IsBackground = true;
                        _Reader.Name = _ThreadName;
                        _Reader.SetApartmentState(_ApartmentState);
                        _Reader.Priority = _ThreadPriority;
                        _Reader.Start();
                    }
                }
                else
                {
                    _Run = false;
                    ThreadKiller.Kill(ref _Reader);
                }
            }
        }

        public void ProcessRemaining()
        {
            lock (this.SyncRoot)
            {
                // Fails while the reader runs; the drain then executes Run on the caller's thread
                // while holding the reentrant SyncRoot lock, so producers block until it ends.
                ForbidEnabled();
                _Run = true;
                Run();
            }
        }

        void Run()
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            while (_Run)
            {
                try
                {
                    object o = Dequeue();
                    // Item events are raised on the thread running Run, outside the lock unless
                    // Run was entered from ProcessRemaining.
                    OnItemDequeued(new ItemDequeuedEventArgs(o));
                }
                catch (ThreadInterruptedException)
                {
                    _Run = false;
                    break;
                }
                catch (ThreadAbortException)
                {
                    _Run = false;
                    break;
                }
                catch (InvalidOperationException) 
                { 
                    // Without a reader nothing waits, so the empty queue ends a drain.
                    if (Count == 0 && !Enabled)
                    {
                        _Run = false;
                        break;
                    }
                }
                catch(Exception ex)
                { 
                    // Any other failure, including one thrown by a handler, is published and the
                    // loop keeps going; a failure while publishing is swallowed.
                    try
                    {
                        ExceptionManager.Publish(ex);
                    }
                    catch { }
                }   
            }
        }

        private void ForbidEnabled()
        {
            if (_Run || this.Enabled) throw new InvalidOperationException("TsQueue must be disabled to call this method");
        }

        protected void OnItemDequeued(ItemDequeuedEventArgs e)
        {
            // Copies the delegate first so that a handler removed on another thread between the
            // null test and the call cannot leave it null.
            ItemDequeuedEventHandler handler = this._ItemDequeued;
            if (handler != null) handler(this, e);
        }

        public void Dispose()
        {
            // Repeated calls do nothing; handlers are dropped before the reader is stopped.
            if (!_Disposed)
            {
                DisposeManaged();
                DisposeUnmanaged();
                _Disposed = true;
            }
        }

        #region IDisposable

        protected virtual void DisposeManaged()
        {
            this._ItemDequeued = null;
        }

        protected virtual void DisposeUnmanaged()
        {
            Enabled = false;
        }


        #endregion
    }

    #region ItemDequeuedEventArgs

    public class ItemDequeuedEventArgs : EventArgs
    {
        object _Item;
        public ItemDequeuedEventArgs(object item) { _Item = item; }

        public object Item { get { return _Item; } }
        /// <summary>
        /// Also false for a dequeued null, which Queue accepts, so a null item cannot be told apart
        /// from the empty-queue signal.
        /// </summary>
        public bool HasItem { get { return _Item != null; } }

        internal static ItemDequeuedEventArgs EmptyQueue = new ItemDequeuedEventArgs(null);
    }

    #endregion
}
