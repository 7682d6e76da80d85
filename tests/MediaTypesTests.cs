/*
 * Exercises the media-type helpers one at a time, with no graph or UI thread: the pooled
 * allocator, the output buffer that cuts samples at byte positions, four-character codes, struct
 * serialization and codec-data strings. Each fact builds its own objects, so the tests share no
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.MediaTypes;
using Xunit;

namespace Tests
{
    public class MediaTypesTests
    {
        [Fact]
        public void MemAllocatorPoolsBuffersAndWaitsForAFreeOne()
        {
            // With only one buffer, a second GetBuffer finds none free while the first sample is
            // held.
            var allocator = new MemAllocator() { Properties = new AllocatorProperties() { BuffersCount = 1, BufferSize = 8 } };
            allocator.Commit();
            IMediaSample first = allocator.GetBuffer(TimeSpan.Zero, TimeSpan.Zero);
            first.AddRef();

            IMediaSample second = null;
            var thread = new Thread(() => second = allocator.GetBuffer(TimeSpan.Zero, TimeSpan.Zero));
            thread.Start();
            // Join timing out after 300 ms shows that the second caller is blocked, not failed.
            Assert.False(thread.Join(300));
            // Releasing the held sample returns the pool's only buffer, which wakes the waiting
            // thread and hands it that same object.
            first.Release();
            Assert.True(thread.Join(Host.Timeout));
            Assert.Same(first, second);

            allocator.Decommit();
            // After Decommit the allocator hands out null instead of blocking.
            Assert.Null(allocator.GetBuffer(TimeSpan.Zero, TimeSpan.Zero));
        }

        [Fact]
        public void BufferedOutputStreamCutsSamplesAtBytePositions()
        {
            var allocator = new MemAllocator() { Properties = new AllocatorProperties() { BuffersCount = 4, BufferSize = 4 } };
            allocator.Commit();
            var buffer = new BufferedOutputStream(allocator);
            // Takes 6 bytes from offset 10, the values 10 to 15. That is more than one 4-byte
            // buffer, so HasEnoughtData becomes true.
            buffer.AppendStream(new MemoryStream(Enumerable.Range(0, 20).Select(i => (byte)i).ToArray()), 10, 6);
            Assert.True(buffer.HasEnoughtData);

            IMediaSample sample = buffer.GetSample(TimeSpan.Zero, TimeSpan.Zero);
            Assert.Equal(new byte[] { 10, 11, 12, 13 }, sample.Data.Take((int)sample.Length));
            Assert.Equal(0, sample.StartMediaTime);
            // Media times count bytes of the appended stream: this sample covers 0 to 4 and the
            // next covers 4 to 6.
            Assert.Equal(4, sample.EndMediaTime);
            Assert.False(buffer.HasEnoughtData);
            Assert.Equal(2, buffer.Length);

            // The remainder goes out as a short sample.
            sample = buffer.GetSample(TimeSpan.Zero, TimeSpan.Zero);
            Assert.Equal(new byte[] { 14, 15 }, sample.Data.Take((int)sample.Length));
            Assert.Equal(4, sample.StartMediaTime);
            Assert.Equal(6, sample.EndMediaTime);
            Assert.Null(buffer.GetSample(TimeSpan.Zero, TimeSpan.Zero));

            // A sample is appended from its offset; Reset starts the media times again.
            buffer.AppendSample(sample, 1);
            // Offset 1 of the {14, 15} sample adds only 15 and offset 0 adds both, so three bytes
            // are buffered, and Reset drops all of them.
            buffer.AppendSample(sample, 0);
            buffer.Reset();
            Assert.Equal(0, buffer.Length);
            buffer.AppendSample(sample, 1);
            sample = buffer.GetSample(TimeSpan.Zero, TimeSpan.Zero);
            // After Reset, the single byte 15 comes out again, now starting at media time 0.
            Assert.Equal(new byte[] { 15 }, sample.Data.Take((int)sample.Length));
            Assert.Equal(0, sample.StartMediaTime);
        }

        [Fact]
        public void FourCCConvertsBetweenIntAndString()
        {
            // The bytes of "RIFF" are 0x52 0x49 0x46 0x46 read little-endian, so the first
            // character sits in the low byte.
            Assert.Equal("RIFF", (string)(FourCC)0x46464952);
            Assert.Equal(0x46464952, (int)(FourCC)"RIFF");
            // A three-character code is padded with a space, 0x20, in its high byte.
            Assert.Equal(0x20495641, (int)(FourCC)"AVI");
            // A longer string keeps all of its characters rather than being cut to four.
            Assert.Equal("RGB24", (string)(FourCC)"RGB24");
            Assert.Equal("\0\0\0\0", new FourCC().Value);
        }

        [Fact]
        public void WriteTypeAndFillTypeRoundTripAStreamHeader()
        {
            var header = new AviStreamHeader() { HeaderSize = 56, Type = "vids", Handler = "DIB ", Rate = 25, Scale = 1, Length = 3, Bottom = 120 };
            var stream = new MemoryStream();
            new BinaryWriter(stream).WriteType(header);
            // Checking the length before reading back makes a dropped or extra field fail as a
            // size mismatch.
            Assert.Equal(60, stream.Length);

            stream.Position = 0;
            AviStreamHeader read = new BinaryReader(stream).FillType<AviStreamHeader>();
            // Every public property is compared, so any field that does not round-trip fails the
            // test.
            foreach (var property in typeof(AviStreamHeader).GetProperties())
                Assert.Equal(property.GetValue(header, null), property.GetValue(read, null));
        }

        [Fact]
        public void CodecDataOfPcmIsItsWaveFormatInHex()
        {
            var format = new WaveFormatExtensible() { FormatTag = 1, Channels = 2, SamplesPerSec = 44100, AverageBytesPerSecond = 176400, BlockAlign = 4, BitsPerSample = 16 };
            // 44100 is 0xAC44 and 176400 is 0x2B110, which appear little-endian as 44AC0000 and
            // 10B10200. The renderer must report this same string as its audio codec private data.
            Assert.Equal("0100020044AC000010B10200040010000000", format.ToCodecDataString());
        }
    }
}
