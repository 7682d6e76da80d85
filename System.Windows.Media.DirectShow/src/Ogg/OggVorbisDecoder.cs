using System.IO;
using System.Windows.Media.DirectShow.Filters;
using NVorbis;

namespace System.Windows.Media.DirectShow.Ogg
{
    /// <summary>
    /// This filter loads an Ogg Vorbis stream and decodes it to 16-bit PCM, pushed through its one
    /// output pin on Run.
    /// </summary>
    public class OggVorbisDecoder : MediaSourceAsync
    {
        OggVorbisDecoderOutputPin _outputPin;

        #region IFilter Members

        public override string Name
        {
            get { return "Ogg Vorbis Decoder"; }
        }

        #endregion

        /// <summary>
        /// Reads the stream's channels and rate; a stream that is not Ogg Vorbis throws, and the
        /// load completes with that error. Each load replaces the output pin.
        /// </summary>
        protected override void OnStreamAvailable(Stream stream)
        {
            base.OnStreamAvailable(stream);

            AMMediaType mediaType;
            using (VorbisReader reader = new VorbisReader(stream, false))
                mediaType = WaveFormatExtensible.PcmMediaType((short)reader.Channels, reader.SampleRate, 16);

            if (_outputPin != null)
                Pins.Remove(_outputPin);
            _outputPin = new OggVorbisDecoderOutputPin(this, mediaType);
            Pins.Add(_outputPin);
        }

        /// <summary>
        /// The decoding runs on the filter's worker, which Stop aborts; resumed from pause, it
        /// goes on.
        /// </summary>
        protected override void RunInternal(TimeSpan start)
        {
            base.RunInternal(start);
            if (State != FilterState.Paused)
                this.QueueWork(this.Decode);
        }

        /// <summary>
        /// Decodes with a new reader, which reads the stream from its start, so every run plays
        /// the whole stream; then flushes and sends end of stream.
        /// </summary>
        private void Decode(object state)
        {
            using (VorbisReader reader = new VorbisReader(CurrentStream, false))
            {
                float[] samples = new float[4096 * reader.Channels];
                byte[] data = new byte[samples.Length * 2];
                int count;
                while (State != FilterState.Stopped && (count = reader.ReadSamples(samples, 0, samples.Length)) > 0)
                {
                    // The reader clips the samples to [-1, 1].
                    for (int i = 0; i < count; i++)
                    {
                        short value = (short)(samples[i] * short.MaxValue);
                        data[2 * i] = (byte)value;
                        data[2 * i + 1] = (byte)(value >> 8);
                    }
                    _outputPin.ProcessStream(new MemoryStream(data), 0, count * 2);
                }
            }
            if (State != FilterState.Stopped)
            {
                _outputPin.Flush();
                _outputPin.DeliverEndOfStream();
            }
        }
    }
}
