/*
 * A pool of reusable sample buffers, all guarded by one lock on the free queue. GetBuffer hands
 * out a pooled or newly made sample. A sample's Release that brings its count to 0 sends it back
 * through ReturnBuffer. Commit and Decommit decide whether callers wait or get null. Setting
 * Properties forgets the pool, so buffers of an older size that are still out are dropped when
 * they come back.
 */
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Media.DirectShow.MediaTypes
{
    /// <summary>
    /// Default allocator: a pool of BuffersCount samples of BufferSize bytes. A sample is handed
    /// out at reference count 0 and goes back to the pool when released to 0; while committed,
    /// GetBuffer waits for one to come back. Decommitted, GetBuffer returns null.
    /// </summary>
    public class MemAllocator : IMemAllocator
    {
        /// <summary>
        /// By default at most 4 buffers of 16384 bytes each exist, 65536 bytes in all.
        /// </summary>
        AllocatorProperties _properties = new AllocatorProperties() { BuffersCount = 4, BufferSize = 16384 };
        Queue<MediaSample> free = new Queue<MediaSample>();
        /// <summary>
        /// Buffers made since Properties was last set; together with the free queue it caps how
        /// many exist at BuffersCount.
        /// </summary>
        int created;
        bool committed;

        /// <summary>
        /// Setting null keeps the current properties.
        /// </summary>
        public AllocatorProperties Properties
        {
            get { return _properties; }
            set
            {
                lock (free)
                {
                    if (value == null)
                        return;
                    _properties = value;
                    // Pooled buffers of the old size are discarded and the count restarts, so new
                    // buffers get the new BufferSize; samples still out no longer count against
                    // BuffersCount.
                    free.Clear();
                    created = 0;
                }
            }
        }

        public IMediaSample GetBuffer(TimeSpan startTime, TimeSpan endTime)
        {
            lock (free)
            {
                // Waits only when nothing is free and nothing more may be made; ReturnBuffer and
                // Decommit pulse the lock, and the loop checks again because another waiter may
                // have taken the buffer first.
                while (committed && free.Count == 0 && created >= _properties.BuffersCount)
                    Monitor.Wait(free);
                // Checked after the wait, so a caller blocked when Decommit runs wakes and gets
                // null.
                if (!committed)
                    return null;

                MediaSample sample;
                if (free.Count > 0)
                {
                    sample = free.Dequeue();
                }
                else
                {
                    sample = new MediaSample(this, new byte[_properties.BufferSize]);
                    created++;
                }
                // Clears what the previous holder set, including the reference count and the media
                // type.
                sample.Reset(startTime, endTime);
                return sample;
            }
        }

        public void Commit()
        {
            lock (free)
            {
                committed = true;
            }
        }

        public void Decommit()
        {
            lock (free)
            {
                committed = false;
                Monitor.PulseAll(free);
            }
        }

        void ReturnBuffer(MediaSample sample)
        {
            lock (free)
            {
                // A buffer of an earlier size is dropped rather than pooled.
                if (sample.Data.Length == _properties.BufferSize)
                    free.Enqueue(sample);
                // Wakes every waiter in GetBuffer to look again for a free buffer.
                Monitor.PulseAll(free);
            }
        }

        /// <summary>
        /// A sample of this allocator
        /// </summary>
        class MediaSample : IMediaSample
        {
            MemAllocator allocator;
            byte[] data;
            int references;

            public MediaSample(MemAllocator allocator, byte[] data)
            {
                this.allocator = allocator;
                this.data = data;
            }

            internal void Reset(TimeSpan startTime, TimeSpan endTime)
            {
                references = 0;
                Length = 0;
                StartMediaTime = 0;
                EndMediaTime = 0;
                MediaType = null;
                StartTime = startTime;
                EndTime = endTime;
            }

            public byte[] Data
            {
                get { return data; }
            }

            public AMMediaType MediaType { get; set; }
            public long Length { get; set; }
            public long StartMediaTime { get; set; }
            public long EndMediaTime { get; set; }
            public TimeSpan StartTime { get; set; }
            public TimeSpan EndTime { get; set; }

            public void AddRef()
            {
                Interlocked.Increment(ref references);
            }

            public void Release()
            {
                // Only the release that brings the count to 0 returns the buffer; Interlocked
                // keeps the count exact when holders on different threads release the same sample.
                if (Interlocked.Decrement(ref references) == 0)
                    allocator.ReturnBuffer(this);
            }
        }
    }
}
