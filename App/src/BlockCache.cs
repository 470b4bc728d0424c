/*
 * Keeps two caches of byte blocks keyed by int. The first is a fixed set of reusable
 * TimestampedBuffer slots, replaced oldest-timestamp first and found through an offset index. The
 * second holds blocks only through weak references, and a small ring of strong references keeps
 * the most recently used ones alive. Both are built lazily by the first Store or Put and sized
 * from ScanThresholds, and each cache is guarded by its own lock.
 */
using System;
using System.Collections.Generic;

internal sealed partial class BlockCache
{
    private TimestampedBuffer[] slots;
    private Dictionary<int, TimestampedBuffer> index;
    /// <summary>
    /// Volatile so the unlocked checks in EnsureInitialized, TryGet and TryRead see the write made
    /// under the lock.
    /// </summary>
    private volatile bool initialized;
    private ScanThresholds thresholds;
    private Dictionary<int, WeakReference> weakBlocks;
    private object weakLock;
    /// <summary>
    /// The entry count at which Put prunes dead weak entries; it starts from GetTimeoutSeconds and
    /// is recomputed after each prune.
    /// </summary>
    private int weakCapacity;
    /// <summary>
    /// Ring of strong references filled by Touch; while a block is listed here it cannot be
    /// collected, so its weak entry stays readable.
    /// </summary>
    private object[] recentBlocks;
    private int recentIndex;
    private readonly object syncRoot = new object();

    public BlockCache(ScanThresholds thresholds)
    {
        this.thresholds = thresholds;
    }

    /// <summary>
    /// Double-checked: the second test under syncRoot stops two racing first callers from building
    /// the fields twice, and initialized is set last so no reader sees it true before every field
    /// exists.
    /// </summary>
    private void EnsureInitialized()
    {
        if (initialized)
        {
            return;
        }
        lock (syncRoot)
        {
            if (initialized)
            {
                return;
            }
            slots = new TimestampedBuffer[thresholds.GetPageSize()];
            for (int i = 0; i < thresholds.GetPageSize(); i++)
            {
                slots[i] = new TimestampedBuffer();
            }
            index = new Dictionary<int, TimestampedBuffer>();
            weakBlocks = new Dictionary<int, WeakReference>();
            weakLock = new object();
            weakCapacity = thresholds.GetTimeoutSeconds();
            recentBlocks = new object[thresholds.GetRetryCount()];
            initialized = true;
        }
    }

    public void Store(TimestampedBuffer item)
    {
        EnsureInitialized();
        lock (syncRoot)
        {
            TimestampedBuffer slot;
            // A known offset only takes the new timestamp; its data is not copied again.
            if (index.TryGetValue(item.Offset, out slot) && slot != null)
            {
                slot.Timestamp = item.Timestamp;
                return;
            }

            // Picks the slot with the earliest timestamp; the strict comparison means that on ties
            // the lowest index wins.
            int oldest = 0;
            DateTime oldestTime = slots[0].Timestamp;
            for (int i = 1; i < thresholds.GetPageSize(); i++)
            {
                if (slots[i].Timestamp < oldestTime)
                {
                    oldest = i;
                    oldestTime = slots[i].Timestamp;
                }
            }

            slot = slots[oldest];
            // A slot without data is being used for the first time and gets a GetMaxCount-byte
            // array; otherwise its old offset is marked empty before CopyBuffer overwrites Offset,
            // after which the old key could no longer be found.
            if (slot.Data == null)
            {
                slot.Data = new byte[thresholds.GetMaxCount()];
            }
            else
            {
                index[slot.Offset] = null;
            }
            CopyBuffer(item, slot);
            index[slot.Offset] = slot;
            // Empty entries are purged only once the index holds more than twice the slot count,
            // e.g. with 4 slots on the ninth entry.
            if (index.Count > thresholds.GetPageSize() * 2)
            {
                RemoveEmptyEntries();
            }
        }
    }

    private void RemoveEmptyEntries()
    {
        Dictionary<int, TimestampedBuffer> entries = index;
        List<int> emptyKeys = new List<int>();
        foreach (KeyValuePair<int, TimestampedBuffer> entry in entries)
        {
            if (entry.Value == null)
            {
                emptyKeys.Add(entry.Key);
            }
        }
        foreach (int key in emptyKeys)
        {
            entries.Remove(key);
        }
    }

    /// <summary>
    /// Returns false without locking if nothing was ever stored. A hit copies the slot into target,
    /// whose Data must hold GetMaxCount bytes, and restamps the slot so it moves back in the
    /// eviction order.
    /// </summary>
    public bool TryGet(int key, ref TimestampedBuffer target)
    {
        if (!initialized)
        {
            return false;
        }
        lock (syncRoot)
        {
            TimestampedBuffer found;
            if (index.TryGetValue(key, out found) && found != null)
            {
                CopyBuffer(found, target);
                return true;
            }
        }
        return false;
    }

    private void CopyBuffer(TimestampedBuffer source, TimestampedBuffer target)
    {
        // Stamping the source with the current time is what moves a stored or read block to the
        // back of the eviction order.
        source.Timestamp = DateTime.UtcNow;
        target.Offset = source.Offset;
        target.Length = source.Length;
        target.Timestamp = source.Timestamp;
        // Always copies GetMaxCount bytes, whatever Length says.
        Buffer.BlockCopy(source.Data, 0, target.Data, 0, thresholds.GetMaxCount());
    }

    /// <summary>
    /// Skips a block already in the ring; otherwise overwrites the place at recentIndex and wraps,
    /// e.g. with 3 places writes go to 0, 1, 2, 0.
    /// </summary>
    private void Touch(object block)
    {
        for (int i = 0; i < recentBlocks.Length; i++)
        {
            if (recentBlocks[i] == block)
            {
                return;
            }
        }
        recentBlocks[recentIndex] = block;
        recentIndex++;
        if (recentIndex == recentBlocks.Length)
        {
            recentIndex = 0;
        }
    }

    /// <summary>
    /// Acts only when the count reaches weakCapacity: keeps the live entries and sets the next
    /// threshold to twice their number but at least 10, e.g. 8 live gives 16 and 3 live gives 10.
    /// </summary>
    private void PruneWeakBlocks()
    {
        if (weakBlocks.Count >= weakCapacity)
        {
            Dictionary<int, WeakReference> alive = new Dictionary<int, WeakReference>();
            foreach (KeyValuePair<int, WeakReference> entry in weakBlocks)
            {
                if (entry.Value.IsAlive)
                {
                    alive.Add(entry.Key, entry.Value);
                }
            }
            weakBlocks = alive;
            weakCapacity = Math.Max(alive.Count * 2, 10);
        }
    }

    public void Put(int key, byte[] buffer, int offset, int count, bool complete)
    {
        EnsureInitialized();
        lock (weakLock)
        {
            WeakBlock block = null;
            WeakReference reference;
            if (weakBlocks.TryGetValue(key, out reference))
            {
                block = reference.Target as WeakBlock;
            }
            // A live block is refilled only when the new count exceeds its current length, so
            // shorter data never replaces longer.
            if (block != null)
            {
                if (block.data.Length < count)
                {
                    block.atb(buffer, offset, count, complete);
                }
            }
            else
            {
                PruneWeakBlocks();
                block = new WeakBlock(buffer, offset, count, complete);
                weakBlocks[key] = new WeakReference(block);
            }
            Touch(block);
        }
    }

    /// <summary>
    /// Copies from the start of the block. If it holds fewer than count bytes, it succeeds only
    /// when marked complete and then reads what it has, e.g. 100 available for 200 asked gives read
    /// 100.
    /// </summary>
    public bool TryRead(int key, byte[] buffer, int offset, int count, out int read)
    {
        read = 0;
        if (!initialized)
        {
            return false;
        }
        lock (weakLock)
        {
            WeakReference reference;
            if (!weakBlocks.TryGetValue(key, out reference))
            {
                return false;
            }
            WeakBlock block = reference.Target as WeakBlock;
            if (block == null)
            {
                return false;
            }
            int available = block.data.Length;
            read = count;
            if (available < count)
            {
                if (!block.isComplete)
                {
                    return false;
                }
                read = available;
            }
            Buffer.BlockCopy(block.data, 0, buffer, offset, read);
            Touch(block);
            return true;
        }
    }

    private sealed partial class WeakBlock
    {
        public byte[] data;
        public bool isComplete;

        public WeakBlock(byte[] buffer, int offset, int count, bool complete)
        {
            atb(buffer, offset, count, complete);
        }
    }
}
