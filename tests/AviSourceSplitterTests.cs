/*
 * Checks the AVI splitter, and the parser and writer beneath it, on AVIs built by TestAvi.Build,
 * often with a few bytes overwritten to make a header other or broken. Load runs the splitter
 * inside a graph on the UI thread and blocks until LoadCompleted, whose arguments stay in loaded;
 * with run, the audio pin feeds a file writer or a given renderer and the graph runs. The parser
 * tests read the same bytes without a graph: Parse first, then packets until null.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using Xunit;

namespace Tests
{
    public class AviSourceSplitterTests
    {
        /// <summary>
        /// Latin-1 maps each byte to one char and back, so an offset found by IndexOf is the same
        /// byte offset, and test strings of chars up to 0xFF give exactly those bytes.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// Two video frames of 24 bytes, the first all zero and the second all 7.
        /// </summary>
        static readonly byte[][] Frames = { new byte[24], Enumerable.Repeat((byte)7, 24).ToArray() };
        FilterGraph graph;
        GraphEvents events;
        AviSourceSplitter splitter;
        MemoryStream output = new MemoryStream();
        AsyncCompletedEventArgs loaded;

        /// <summary>
        /// AviPage's graph, with a file writer for the renderer unless one is given: the splitter
        /// loads the AVI; with run, LoadCompleted connects the audio and runs the graph.
        /// </summary>
        void Load(byte[] avi, bool run = false, IBaseFilter renderer = null)
        {
            // Set in LoadCompleted whether the load failed or not, so a failing load still
            // returns.
            var done = new ManualResetEvent(false);
            Host.OnUI(() =>
            {
                graph = new FilterGraph();
                events = new GraphEvents(graph);
                splitter = new AviSourceSplitter();
                var writer = renderer ?? new FileWriter() { FileStream = output };
                graph.AddFilter("source", splitter);
                graph.AddFilter("file", writer);
                splitter.LoadCompleted += (s, e) =>
                {
                    loaded = e;
                    // Only the audio major type is connected, so the video pin stays free; a
                    // failed load connects nothing.
                    if (run && e.Error == null)
                    {
                        graph.ConnectFilters(splitter, writer, MediaMajorTypes.Audio);
                        graph.RunAsync();
                    }
                    done.Set();
                };
                splitter.LoadAsync(new MemoryStream(avi));
            });
            Assert.True(done.WaitOne(Host.Timeout), "No LoadCompleted");
        }

        /// <summary>
        /// Overwrites the AVI's bytes at skip bytes past the first place where text is.
        /// </summary>
        static byte[] Patch(byte[] avi, string text, int skip, byte[] bytes)
        {
            // IndexOf finds the first match only; for example Avi("vids", 4, "XVID") writes over
            // the four bytes after the first vids, which in an AVI stream header is the handler
            // code.
            bytes.CopyTo(avi, Latin1.GetString(avi).IndexOf(text, StringComparison.Ordinal) + skip);
            return avi;
        }

        /// <summary>
        /// The classic AVI of two frames and an audio chunk, patched as Patch does.
        /// </summary>
        static byte[] Avi(string text = "RIFF", int skip = 0, string bytes = "RIFF")
        {
            // The defaults write RIFF over RIFF, leaving the built file as it is.
            return Patch(TestAvi.Build(Frames, new[] { new byte[8] }), text, skip, Latin1.GetBytes(bytes));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(6)]
        public void ClassicAviGivesAPinAStreamTypedFromItsHeaders(int codecData)
        {
            // Build gets 0 or 6 extra bytes as its third argument; the types asserted are the same
            // for both.
            Load(TestAvi.Build(Frames, new[] { new byte[8] }, new byte[codecData]));

            Assert.Null(loaded.Error);
            // Single requires each pin to offer exactly one type; pin 0 is video and pin 1 audio.
            var types = splitter.Pins.Select(p => p.MediaTypes.Single()).ToArray();
            Assert.Equal(2, types.Length);
            Assert.Equal(new object[] { MediaMajorTypes.Video, MediaSubTypes.RGB24, "RGB24" }, new object[] { types[0].MajorType, types[0].SubType, (string)types[0].FourCC });
            var video = (BitmapInfoHeader)types[0].Format;
            Assert.Equal(new[] { TestAvi.Width, TestAvi.Height, 24 }, new[] { video.Width, video.Height, video.BitCount });
            Assert.Equal(new object[] { MediaMajorTypes.Audio, MediaSubTypes.PCM, "PCM" }, new object[] { types[1].MajorType, types[1].SubType, (string)types[1].FourCC });
            var audio = (WaveFormatExtensible)types[1].Format;
            // Average bytes per second is rate times channels times the 2 bytes of a 16-bit
            // sample.
            Assert.Equal(new[] { TestAvi.Channels, TestAvi.Rate, TestAvi.Rate * TestAvi.Channels * 2 }, new[] { audio.Channels, audio.SamplesPerSec, audio.AverageBytesPerSecond });
        }

        [Fact]
        public void AudioWrittenIsThePayloadOfTheAudioChunks()
        {
            // The first chunk's odd size puts a pad byte after it.
            byte[] data = Host.Tone(440, TestAvi.Rate, TestAvi.Channels, 0.5);
            // Chunks of 1001, 3000 and the remaining bytes; the written output must be their
            // payloads joined, without the pad byte.
            var chunks = new[] { data.Take(1001).ToArray(), data.Skip(1001).Take(3000).ToArray(), data.Skip(4001).ToArray() };
            Load(TestAvi.Build(Frames, chunks), true);

            events.WaitFor(MediaNotification.Completed);
            Assert.Equal(data, output.ToArray());
        }

        [Theory]
        [InlineData("vids", "DIB ", "RGBA")]
        [InlineData("vids", "XVID", "XVID")]
        [InlineData("auds", "abcd", "PCM")]
        public void HandlerGivesTheSubtype(string type, string handler, string fourCC)
        {
            // Writes the handler four bytes after the first stream type: DIB gives ARGB with
            // FourCC RGBA, an unknown video handler keeps its code with an unknown subtype, and
            // audio stays PCM whatever its handler.
            Load(Avi(type, 4, handler));

            var mediaType = splitter.Pins[type == "vids" ? 0 : 1].MediaTypes.Single();
            Assert.Equal(fourCC == "RGBA" ? MediaSubTypes.ARGB : fourCC == "PCM" ? MediaSubTypes.PCM : MediaSubTypes.Unknown, mediaType.SubType);
            Assert.Equal(fourCC, (string)mediaType.FourCC);
        }

        [Fact]
        public void AviPageGraphPlaysTheAudioToItsEnd()
        {
            // Two chunks of half a second each.
            Load(TestAvi.Build(Frames, new[] { new byte[16000], new byte[16000] }), true, new VideoAudioRenderer());
            events.WaitFor(MediaNotification.Completed);
            // The position equals the audio's length exactly, one second.
            Assert.Equal(TimeSpan.FromSeconds(1), Host.OnUI(() => graph.CurrentPosition));
        }

        [Fact]
        public void AudioOfAnotherFormatTagIsUnknown()
        {
            // Sixty-four bytes past auds lies past the 56-byte stream header and the 8-byte strf
            // chunk header, at the audio format's tag, which becomes 0x55.
            Load(Patch(Avi("auds", 4, "abcd"), "auds", 64, new byte[] { 0x55, 0 }));

            Assert.Equal(MediaSubTypes.Unknown, splitter.Pins[1].MediaTypes.Single().SubType);
        }

        /// <summary>
        /// Each case breaks one header: the video type becomes txts, the strf id 56 bytes after
        /// auds becomes JUNK, the first JUNK's size becomes -2, the RIFF id becomes RIFX, and the
        /// AVI form type becomes WAVE.
        /// </summary>
        [Theory]
        [InlineData("vids", 0, "txts", "Unknown header type")]
        [InlineData("auds", 56, "JUNK", "Unknown AVI header format")]
        [InlineData("JUNK", 4, "\xFE\xFF\xFF\xFF", "Invalid chunk size")]
        [InlineData("RIFF", 0, "RIFX", "Invalid file format")]
        [InlineData("AVI ", 0, "WAVE", "Invalid file format")]
        public void BadHeaderFailsTheLoad(string text, int skip, string bytes, string error)
        {
            Load(Avi(text, skip, bytes));

            Assert.Equal(error, loaded.Error.Message);
        }

        /// <summary>
        /// Unchanged, packets come as video, audio, video; in the second case the 20 bytes written
        /// replace the first frame's 32-byte chunk with a LIST of 24 bytes, rec plus a JUNK whose
        /// 12 bytes are the rest of the frame data, 4 + 8 + 12 = 24, so only the audio and the
        /// second frame remain.
        /// </summary>
        [Theory]
        [InlineData("RIFF", "RIFF", new[] { 0, 1, 0 })]
        [InlineData("00db", "LIST\x18\0\0\0rec JUNK\x0C\0\0\0", new[] { 1, 0 })]
        public void ParserReadsThePacketsUpToTheIndex(string text, string bytes, int[] streams)
        {
            // The second case turns the first frame into a record list that holds padding.
            var parser = new AviFileParser(new BinaryReader(new MemoryStream(Avi(text, 0, bytes))));
            // Reading packets before Parse is refused.
            Assert.Throws<InvalidOperationException>(() => parser.ReadNextPacket());
            parser.Parse();

            Assert.Equal(streams, streams.Select(s => parser.ReadNextPacket().StreamIndex));
            // Null comes once the last packet has been read.
            Assert.Null(parser.ReadNextPacket());
        }

        /// <summary>
        /// Unchanged, the file has two top-level lists, the first holding two; in the second case
        /// the LIST size 0x14 = 20 covers INFO and two empty 8-byte entries, adding a third list
        /// while movi stays last.
        /// </summary>
        [Theory]
        [InlineData("RIFF", "RIFF", 2)]
        [InlineData("JUNK", "LIST\x14\0\0\0INFOISFT\0\0\0\0INAM\0\0\0\0", 3)]
        public void ParsedListsAreThoseOfTheFile(string text, string bytes, int lists)
        {
            // The second case turns the padding into a metadata list of two entries.
            AviFile file = new AviFileParser(new BinaryReader(new MemoryStream(Avi(text, 0, bytes)))).Parse();

            Assert.Equal(lists, file.Lists.Count);
            Assert.Equal(2, file.Lists[0].Lists.Count);
            Assert.Equal("movi", file.Lists.Last().Name);
        }

        [Fact]
        public void WriterFillsInTheRiffSize()
        {
            // An AVI of one empty list is enough for the writer to produce a RIFF header.
            var stream = new MemoryStream();
            var file = new AviFile();
            file.Lists.Add(new AviList());
            new AviFileWriter(new BinaryWriter(stream)).Write(file);

            // The RIFF size at offset 4 counts everything after its id and size field, the
            // stream's length less 8.
            Assert.Equal(stream.Length - 8, BitConverter.ToInt32(stream.ToArray(), 4));
        }

        [Fact]
        public void NegativePacketSizeIsRefused()
        {
            // The first frame's size field becomes 0xFFFFFFFF, -1 as a signed 32-bit value; Parse
            // still succeeds and the packet read refuses it.
            var parser = new AviFileParser(new BinaryReader(new MemoryStream(Avi("00db", 4, "\xFF\xFF\xFF\xFF"))));
            parser.Parse();

            Assert.Throws<FormatException>(() => parser.ReadNextPacket());
        }
    }
}
