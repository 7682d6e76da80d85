/*
 * Holds the buffer count and buffer size given to an allocator; only the size is checked.
 */
using System;
namespace System.Windows.Media.DirectShow
{
    public class AllocatorProperties
    {
        long _bufferSize;

        public int BuffersCount { get; set; }

        public long BufferSize
        {
            get
            {
                return _bufferSize;
            }
            set
            {
                // Zero or negative sizes throw, so 0 is seen only before the first assignment.
                if (value <= 0)
                    throw new ArgumentException("Invalid buffer size. Must be great than zero");

                _bufferSize = value;
            }
        }
    }
}
