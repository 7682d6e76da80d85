/*
 * Converts one audio file to a WAV file. Main checks its two arguments, then queues all graph work
 * on the dispatcher and blocks until the graph completes or something fails. On the dispatcher the
 * source, WaveWriter and FileWriter filters are created. Once the source has loaded, they are
 * connected, the output file is opened and the graph runs. Main then prints the bytes written,
 * closes the output and returns 0, 1 on error, or 2 on bad usage.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;

namespace Example
{
    /// <summary>
    /// Converts an audio file (.wav, .ogg or the audio of an .avi) to a WAV file with the graph
    /// that the Demo's WaveWriterPage builds: source -> WaveWriter -> FileWriter. It does the
    /// host's part: the graph code runs on the UI thread of the Silverlight stand-in.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example <input .wav|.ogg|.avi> <output .wav>");
                // Exit code 2 marks a usage error, apart from 1 for a failed conversion.
                return 2;
            }

            string error = null;
            FileWriter fileWriter = null;
            var done = new ManualResetEvent(false);
            Action<string> fail = (message) =>
            {
                // Only the first message is kept, so a later error cannot replace the cause;
                // setting done wakes Main either way.
                error = error ?? message;
                done.Set();
            };

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    FilterGraph graph = new FilterGraph();
                    graph.MediaEvent += (s, e) =>
                    {
                        Console.WriteLine("Media event: " + e.Notification);
                        // Completed sets done with error still null, so Main returns 0.
                        if (e.Notification == MediaNotification.Completed)
                            done.Set();
                        else if (e.Notification == MediaNotification.Error)
                            fail(((System.Windows.Media.DirectShow.ErrorEventArgs)e).Error.Message);
                    };

                    MediaSourceAsync source = CreateSource(Path.GetExtension(args[0]));
                    graph.AddFilter("source", source);
                    WaveWriter waveWriter = new WaveWriter();
                    graph.AddFilter("wave", waveWriter);
                    fileWriter = new FileWriter();
                    graph.AddFilter("file", fileWriter);

                    // The filters are connected and the output file is created only after a
                    // successful load; on a load error no output file exists.
                    source.LoadCompleted += (s, e) =>
                    {
                        if (e.Error != null)
                        {
                            fail(e.Error.Message);
                            return;
                        }
                        graph.ConnectFilters(source, waveWriter, MediaMajorTypes.Audio);
                        graph.ConnectFilters(waveWriter, fileWriter);
                        // The stream is given to the FileWriter before RunAsync, so it is in place
                        // before the graph runs.
                        fileWriter.FileStream = File.Create(args[1]);
                        graph.RunAsync();
                    };
                    source.LoadAsync(new Uri(Path.GetFullPath(args[0])));
                }
                catch (Exception e)
                {
                    fail(e.Message);
                }
            });

            done.WaitOne();
            // fileWriter is null if an exception came before it was made; FileStream is null if
            // loading failed or never finished.
            if (fileWriter != null && fileWriter.FileStream != null)
            {
                Console.WriteLine("Bytes written: " + fileWriter.FileStream.Length);
                fileWriter.FileStream.Dispose();
            }
            if (error != null)
            {
                Console.Error.WriteLine("Error: " + error);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The source filter for the input's extension.
        /// </summary>
        static MediaSourceAsync CreateSource(string extension)
        {
            // The extension includes its dot and is matched case-insensitively: "song.OGG" gives
            // ".OGG", which selects OggVorbisDecoder.
            switch (extension.ToLowerInvariant())
            {
                case ".wav":
                    return new WaveSourceParser();
                case ".ogg":
                    return new OggVorbisDecoder();
                case ".avi":
                    return new AviSourceSplitter();
            }
            // The throw lands in the dispatcher's catch, so an unknown extension reaches Main as
            // an error and exit code 1.
            throw new NotSupportedException("Unknown input type " + extension);
        }
    }
}
