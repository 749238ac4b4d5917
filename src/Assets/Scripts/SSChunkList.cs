using System;
using System.Collections.Generic;

/// <summary>
/// SSChunkData implements a simple structure that is used by the chunk list
/// for keeping track of the number of allocated chunks and least recently used
/// chunks to be allocated
/// </summary>
public class SSChunkData<T>
{
    public int _key;
    public DateTime _timestamp;
    public List<T> _chunk;
}

/// <summary>
/// SSChunkList implements a list that allocates chunks of data in a dictionary using the (int) key as for indexing
/// into those chunks.
/// For examples: if you have a chunk size of 10, and a key value of 15 (i.e. you are trying to access the 15th element)
/// then the chunk list will create a chunk on index 1 (key is 15 so 15/ChunkSize  = 1, and it will access element on
/// index 5 (physical remainder for 15 divided by 10 = 5)
/// 
/// When all chunks are in use, the least recently used chunk is recycled
/// </summary>
public class SSChunkList<T>
{
    int _maxChunks;
    int _chunkSize;

    Dictionary<int, SSChunkData<T>> _data = new Dictionary<int, SSChunkData<T>>();

    public SSChunkList(int maxChunks, int chunkSize)
    {
        this._maxChunks = maxChunks;
        this._chunkSize = chunkSize;
    }

    public T this[int i]
    {
        set
        {
            // Example with chunk size 10: i = 15 gives chunk 1, slot 5.
            int chunkIndex = i / _chunkSize;
            int index = i % _chunkSize;

            if (_data.ContainsKey(chunkIndex))
            {
                var chunk = _data[chunkIndex];
                // A write counts as a use, so this chunk becomes the most recently used.
                chunk._timestamp = DateTime.Now;
                chunk._chunk[index] = value;
            }
            else
            {
                if (_data.Keys.Count < _maxChunks)
                {
                    var chunk = new SSChunkData<T>();
                    chunk._timestamp = DateTime.Now;

                    // The list is filled with defaults so any slot can be assigned by index;
                    // unwritten slots read back as default(T).
                    chunk._chunk = new System.Collections.Generic.List<T>(_chunkSize);
                    for (int j = 0; j < _chunkSize; j++)
                        chunk._chunk.Add(default(T));

                    chunk._key = chunkIndex;

                    chunk._chunk[index] = value;

                    // insert chunk to the collection
                    _data.Add(chunkIndex, chunk);
                }
                else
                {
                    SSChunkData<T> lruChunk = null;
                    int lruKey = 0;
                    // Starting at MaxValue makes the first chunk always compare as older; with the
                    // strict comparison, ties keep the first chunk found.
                    DateTime lruTimestamp = DateTime.MaxValue;

                    // find one chunk to evict (i.e. least recently used chunk)
                    foreach (SSChunkData<T> data in _data.Values)
                    {
                        if (data._timestamp < lruTimestamp)
                        {
                            lruChunk = data;
                            lruTimestamp = lruChunk._timestamp;
                        }
                    }

                    // evict
                    _data.Remove(lruChunk._key);

                    // recycle -  reset values
                    lruChunk._key = chunkIndex;
                    lruChunk._timestamp = System.DateTime.Now;

                    // The recycled list still holds the evicted chunk's values, so every slot is
                    // cleared before reuse.
                    for (int j = 0; j < _chunkSize; j++)
                        lruChunk._chunk[j] = default(T);

                    lruChunk._chunk[index] = value;

                    _data.Add(chunkIndex, lruChunk);
                }
            }
        }
        get
        {
            // Negative indices, never-written chunks and evicted chunks all read as default(T).
            if (i < 0)
                return default(T);

            int chunkIndex = i / _chunkSize;
            int index = i % _chunkSize;

            if (_data.ContainsKey(chunkIndex))
            {
                var chunk = _data[chunkIndex];
                // Reads also refresh the timestamp, so chunks that are read often are not evicted
                // first.
                chunk._timestamp = DateTime.Now;
                return chunk._chunk[index];
            }

            return default(T);
        }
    }

    /// <summary>
    /// Gets the max index that contains data for the given base index
    /// </summary>
    /// <param name="baseIndex"></param>
    /// <returns></returns>
    public int GetMaxIndex(int baseIndex)
    {
        var previousIndex = baseIndex;
        while (true)
        {
            // default(T) marks an empty slot, so a stored value equal to default counts as no
            // data. Walks upward; if baseIndex itself is empty the result is baseIndex - 1. Each
            // read refreshes the chunk it touches.
            if (EqualityComparer<T>.Default.Equals(this[previousIndex], default(T)))
            {
                // we found the previous index - return early
                return previousIndex - 1;
            }

            previousIndex++;
        }
    }

    /// <summary>
    /// Gets the minimal index that contains data for the given base index
    /// </summary>
    /// <param name="baseIndex"></param>
    /// <returns></returns>
    public int GetMinIndex(int baseIndex)
    {
        var previousIndex = baseIndex;
        while (true)
        {

            // Walks downward; the getter returns default for negative indices, so the walk stops
            // at index 0 at the latest.
            if (EqualityComparer<T>.Default.Equals(this[previousIndex], default(T)))
            {
                // we found the earlier index - return early
                return previousIndex + 1;
            }

            previousIndex--;
        }
    }
}
