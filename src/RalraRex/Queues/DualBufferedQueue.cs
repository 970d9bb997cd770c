using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RalraRex.Utilities;

namespace RalraRex.Queues
{
    /// <summary>
    /// Heap buffered queue. Maintains two queues. One queue is filled with 
    /// new item until the buffer is reached. Then a new buffer is filled.
    /// If the client is reading queue items, then it reads from the available
    /// write buffer until the read queue is empty. Then it artomically switches to the inactive
    /// queue. This provides thread safety while allowing for parrallel reading and writing of blocks.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ComVisible(false)]
    public class DualBufferedQueue<T>
    {
        string name;
        /// <summary>
        /// Holds every write queue that Add creates, in creation order. Pop drains them from the
        /// front, so items come out in the order their queues were started.
        /// </summary>
        Queue<GenericQueueZipper<T>> queueCarrausell;
        GenericQueueZipper<T> currentWriteQueue = null;
        GenericQueueZipper<T> currentReadQueue = null;

        public long totalAdded = 0;
        public long totalRead = 0;

        /// <summary>
        /// Number of outstanding items. Both counters are public and flushAllQueues resets them
        /// together, so writing either one from outside changes this value.
        /// </summary>
        public long Count { get { return totalAdded - totalRead; } }

        int bufferSize = 100;
        public DualBufferedQueue(string name, int bufferSize)
        {
            this.bufferSize = bufferSize;
            this.name = name;
            queueCarrausell = new Queue<GenericQueueZipper<T>>();
        }

        public void Add(T item)
        {
            lock (this)
            {
                // Each new write queue is named with a fresh Guid plus this queue's name. It goes
                // into the carousel at once, so Pop can start draining it before finishBatch runs.
                if (currentWriteQueue == null)
                {
                    currentWriteQueue = new GenericQueueZipper<T>(Guid.NewGuid().ToString() + name, true, bufferSize);
                    queueCarrausell.Enqueue(currentWriteQueue);
                }
                else if (currentWriteQueue.allowFileRead)
                {
                    // A write queue that allows file reads takes no more items here. Clearing it
                    // makes the recursive call start a fresh one.
                    currentWriteQueue = null;
                    Add(item);
                    return;
                }

                currentWriteQueue.AddQueueItem(item);
                totalAdded++;
            }
        }

        public void finishBatch()
        {
            try
            {
                // Only a write queue that allows file reads is finished and released. Otherwise it
                // stays current and keeps taking items. Failures are logged, not thrown.
                lock (this)
                {
                    //write this queue so that it can eventually be dequeued
                    if (currentWriteQueue != null && currentWriteQueue.allowFileRead)
                    {
                        currentWriteQueue.finishWrite();
                        currentWriteQueue = null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.logException(e, Logger.LogFile.CORE);
            }
        }

        public void flushAllQueues()
        {
            lock (this)
            {
                // Each stage has its own try, so a failing Dispose never stops the later stages or
                // the counter reset.
                try
                {
                    //dispose of any queues that are sitting around
                    while (queueCarrausell.Count > 0)
                    {
                        try
                        {
                            GenericQueueZipper<T> q = queueCarrausell.Dequeue();
                            q.Dispose(true);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }

                try
                {
                    //dispose of current write queue
                    if (currentWriteQueue != null)
                    {
                        currentWriteQueue.Dispose(true);
                        currentWriteQueue = null;
                    }
                }
                catch (Exception) { }

                try
                {
                    //dispose of current read queue
                    if (currentReadQueue != null)
                    {
                        currentReadQueue.Dispose(true);
                        currentReadQueue = null;
                    }
                }
                catch (Exception) { }

                // Count becomes zero even if some Dispose calls failed.
                totalAdded = totalRead = 0;
            }
        }

        public T Pop()
        {
            lock (this)
            {
                object obj = null;

                //dequeue a read queue if there is none available
                if (currentReadQueue == null)
                {
                    lock (queueCarrausell)
                    {
                        if (queueCarrausell.Count > 0)
                        {
                            currentReadQueue = queueCarrausell.Dequeue();
                        }
                    }
                }

                //read from the read queue if it is available
                if (currentReadQueue != null)
                {
                    lock (currentReadQueue) 
                    {
                        //clear write queue since we will want to read it as well
                        if (currentWriteQueue != null)
                        {
                            lock (currentWriteQueue)
                            {
                                // If the read queue is the one still being written, it stops being
                                // the write queue. The next Add then starts a new queue instead of
                                // appending to one that is being drained.
                                if (currentReadQueue.Equals(currentWriteQueue))
                                    currentWriteQueue = null;
                            }
                        }

                        //make sure write queue has finished writing all objects
                        currentReadQueue.finishWrite();

                        obj = currentReadQueue.Pop();

                        //null obj means we have reached the end of the queue
                        if (obj == null)
                        {
                            //end of queue. try to dequeue another queue
                            currentReadQueue.Dispose(true);
                            currentReadQueue = null;

                            // The recursive call takes lock(this) again, which Monitor allows on
                            // the same thread. With no queues left, null is returned.
                            if (queueCarrausell.Count > 0)
                                /*recursively call self to grab from next queue
                                 * we will perform null tests on obj in next invocation*/
                                return Pop();
                        }
                        else if (currentReadQueue.endOfQueue())
                        {
                            // The last item was just taken, so the queue is released now. The next
                            // Pop then moves on instead of reading an empty queue.
                            currentReadQueue.Dispose(true);
                            currentReadQueue = null;
                        }
                    }
                }

                // Only real items count as read, so an empty Pop leaves Count unchanged.
                if (obj != null)
                    /*at this point know '(T)obj' is safe cast cause 
                    its not null and (T) anyway*/
                    this.totalRead++;
                // An empty queue yields null here. For a value-type T, unboxing null throws
                // NullReferenceException instead of returning a default.
                return (T)obj;
            }
        }

        /// <summary>
        /// Stops at the first null, so the list may hold fewer than count items. A count of zero or
        /// less gives an empty list. Each item takes the lock separately, so another reader can
        /// interleave.
        /// </summary>
        public List<T> Pop(int count)
        {
            List<T> ret = new List<T>();
            for (int x = 0; x < count; x++)
            {
                T item = this.Pop();
                if (item == null)
                    break;
                ret.Add(item);
            }
            return ret;
        }
    }
}
