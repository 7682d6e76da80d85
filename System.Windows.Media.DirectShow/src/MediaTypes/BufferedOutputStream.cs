using System.IO;

namespace System.Windows.Media.DirectShow.MediaTypes
{
    /// <summary>
    /// Collects the data an output pin pushes and cuts it into samples of the allocator's buffer
    /// size. The media times of a sample are the byte positions of its data in the stream.
    /// </summary>
    public class BufferedOutputStream
    {
        IMemAllocator _allocator;
        byte[] data = new byte[0];
        int start;
        int count;
        long position;

        public BufferedOutputStream(IMemAllocator allocator)
        {
            _allocator = allocator;
        }

        /// <summary>
        /// Bytes buffered and not yet taken as samples.
        /// </summary>
        public long Length
        {
            get { return count; }
        }

        /// <summary>
        /// Whether a full sample can be taken.
        /// </summary>
        public bool HasEnoughtData
        {
            get { return count > 0 && count >= _allocator.Properties.BufferSize; }
        }

        /// <summary>
        /// Appends length bytes of the stream, read from offset.
        /// </summary>
        public void AppendStream(Stream stream, long offset, int length)
        {
            stream.Seek(offset, SeekOrigin.Begin);
            int end = Reserve(length);
            int read, total = 0;
            while (total < length && (read = stream.Read(data, end + total, length - total)) > 0)
                total += read;
            count += total;
        }

        /// <summary>
        /// Appends the data of the sample from offset up to its length.
        /// </summary>
        public void AppendSample(IMediaSample sample, int offset)
        {
            int length = (int)sample.Length - offset;
            int end = Reserve(length);
            Array.Copy(sample.Data, offset, data, end, length);
            count += length;
        }

        /// <summary>
        /// Takes up to one buffer of data as a sample; null when nothing is buffered or the
        /// allocator gives no buffer.
        /// </summary>
        public IMediaSample GetSample(TimeSpan startTime, TimeSpan endTime)
        {
            if (count == 0)
                return null;
            IMediaSample sample = _allocator.GetBuffer(startTime, endTime);
            if (sample == null)
                return null;

            int length = (int)Math.Min(count, Math.Min(sample.Data.Length, _allocator.Properties.BufferSize));
            Array.Copy(data, start, sample.Data, 0, length);
            start += length;
            count -= length;
            sample.Length = length;
            sample.StartMediaTime = position;
            sample.EndMediaTime = position + length;
            position += length;
            return sample;
        }

        /// <summary>
        /// Drops the buffered data and starts the media times again from 0.
        /// </summary>
        public void Reset()
        {
            start = 0;
            count = 0;
            position = 0;
        }

        /// <summary>
        /// Makes room for length more bytes and returns where they go.
        /// </summary>
        int Reserve(int length)
        {
            if (start + count + length > data.Length)
            {
                byte[] larger = count + length > data.Length ? new byte[Math.Max(data.Length * 2, count + length)] : data;
                Array.Copy(data, start, larger, 0, count);
                data = larger;
                start = 0;
            }
            return start + count;
        }
    }
}
