/*
 * Parses a WAV header once the base class has a stream. OnStreamAvailable reads the 44-byte header
 * into a WaveFormatExtensible and a data size. It then builds a fixed-size PCM audio media type
 * from them and installs a new output pin carrying that type. It runs inside the base class's load
 * work, so a thrown header error ends up in LoadCompleted.
 */
using System.IO;
using System.Windows.Media.DirectShow.MediaTypes;
using System.Windows.Media.DirectShow.Pins;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// This filter loads a *.wav RIFF file and parses it to produce raw audio
    /// </summary>
    public class WaveSourceParser : MediaSourceAsync
    {
        #region header
        /// <summary>
        /// Five 4-byte fields before the format (20 bytes), 16 format bytes, then the data ID and
        /// size (8): 20 + 16 + 8 = 44.
        /// </summary>
        internal const int HeaderSize = 44; //this is the minimun header size
        WaveSourceParserOutputPin _outputPin;
        WaveFormatExtensible format;
        int dataSize;
        long offset;

        #endregion
        public WaveSourceParser()
        {
        }

        #region IFilter Members

        public override string Name
        {
            get { return "Wave Parser"; }
        }
        #endregion

        internal WaveSourceParserOutputPin OutputPin
        {
            get { return _outputPin; }
        }

        internal int DataSize
        {
            get { return dataSize; }
        }

        protected override void OnStreamAvailable(Stream stream)
        {
            base.OnStreamAvailable(stream);
            ParseHeader(stream);
            SetFormat(format);
        }

        private void ParseHeader(Stream stream)
        {
            // Shorter streams throw before any read.
            if (stream.Length < HeaderSize)
                throw new InvalidDirectShowMediaTypeException("Invalid file header");

            // The reader is not disposed, so the stream stays open and positioned just past the
            // header bytes read here.
            BinaryReader reader = new BinaryReader(stream);
            format = new WaveFormatExtensible();

            int riffChunkID = reader.ReadInt32();
            int riffChunkSize = reader.ReadInt32();
            int riffFormat = reader.ReadInt32();
            int fmtChunkId = reader.ReadInt32();

            int fmtSize = reader.ReadInt32();
            // Only a 16-byte fmt chunk, the basic PCM layout, is accepted; longer fmt chunks
            // throw.
            if (fmtSize != 16)
                throw new InvalidDirectShowMediaTypeException("Unknown format type");

            format.FormatTag = reader.ReadInt16();
            format.Channels = reader.ReadInt16();
            format.SamplesPerSec = reader.ReadInt32();
            format.AverageBytesPerSecond = reader.ReadInt32();
            format.BlockAlign = reader.ReadInt16();
            format.BitsPerSample = reader.ReadInt16();

            int dataId = reader.ReadInt32();

            // Read as the size of the chunk that directly follows the format fields.
            this.dataSize = reader.ReadInt32();
        }

        private void SetFormat(WaveFormatExtensible format)
        {
            AMMediaType mediaType = new AMMediaType();
            mediaType.MajorType = MediaMajorTypes.Audio;
            mediaType.SubType = MediaSubTypes.PCM;
            mediaType.FixedSizeSamples = true;
            mediaType.Format = format;
            // One sample equals one block, e.g. 4 bytes when BlockAlign is 4.
            mediaType.SampleSize = format.BlockAlign;
            

            // Each stream that becomes available replaces the output pin, with its own format.
            if (_outputPin != null)
                Pins.Remove(_outputPin);
            // The new pin gets this media type as its format.
            _outputPin = new WaveSourceParserOutputPin(this, mediaType);

            Pins.Add(_outputPin);
        }
    }
}
