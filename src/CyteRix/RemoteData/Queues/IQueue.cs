/*
 * Generic queue contract: add items, pop one or a batch, finish a batch, flush, and count.
 */
using System.Collections.Generic;

namespace CyteRix.RemoteData.Queues
{
    interface IQueue<T>
    {
        void Add(T item);
        List<T> Pop(int count);
        T Pop();
        void finishBatch();
        void flushAllQueues();
        long Count { get; }
    }
}
