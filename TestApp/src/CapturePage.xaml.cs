/*
 * Records audio from the default capture device into a WAV file while showing a bar visualization.
 * The constructor builds a single graph holding a capture source, the visualization, a WAV writer
 * and a file writer. Choosing a file enables Play; Play requests device access and loads the
 * capture source. Load completion then chains source, visualization, WAV writer and file writer,
 * and runs the graph. The graph's user-abort notification closes the output file and disables
 * Play, so each recording needs a new file choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.UI;
using System.ComponentModel;

namespace Test
{
    public partial class CapturePage : UserControl
    {
        FilterGraph graph;
        WaveWriter wavWriter;
        FileWriter fileWriter;
        DeviceCaptureSource sourceFilter;
        AudioVisualization audioVisualization;


        public CapturePage()
        {
            InitializeComponent();

            graph = new FilterGraph();
            // The notification handler is attached before anything runs, so the completion and
            // abort notifications are received.
            graph.MediaEvent += new EventHandler<MediaEventArgs>(graph_MediaEvent);

            sourceFilter = new DeviceCaptureSource();
            sourceFilter.LoadCompleted += new AsyncCompletedEventHandler(sourceFilter_LoadCompleted);
            graph.AddFilter("source", sourceFilter);
            
            Visualization visualization = new BarVisualization();
            audioVisualization = new AudioVisualization(visualization);
            // The visualization's element is placed inside the host element v declared in the page
            // markup.
            v.Child = audioVisualization.UIElement;
            graph.AddFilter("av", audioVisualization);

            wavWriter = new WaveWriter();
            graph.AddFilter("wav writer", wavWriter);

            fileWriter = new FileWriter();
            graph.AddFilter("file writer", fileWriter);
        }

        void sourceFilter_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The audio reaches the WAV writer only through the visualization, which is connected
            // between the source and the writer.
            graph.ConnectFilters(sourceFilter, audioVisualization);
            graph.ConnectFilters(audioVisualization, wavWriter);
            graph.ConnectFilters(wavWriter, fileWriter);
            // Recording starts as soon as the connections are made, with no further user step.
            graph.RunAsync();
        }

        void graph_MediaEvent(object sender, MediaEventArgs e)
        {
            switch (e.Notification)
            {
                case MediaNotification.EC_COMPLETE:
                    graph.StopAsync();
                    break;
                case MediaNotification.EC_USERABORT:
                    // This is the only place the output stream is closed; Stop does not close it.
                    // Play stays disabled until File_Click opens a new file.
                    fileWriter.FileStream.Close();
                    playButton.IsEnabled = false;
                    MessageBox.Show("Done!");
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Finishing the file is left to the EC_USERABORT branch of graph_MediaEvent.
            graph.StopAsync();
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            // A stopped graph is left as it is; only Play starts capture.
            if (graph.State == FilterState.Running)
                graph.PauseAsync();
            else if (graph.State == FilterState.Paused)
                graph.RunAsync();
        }

        private void Play_Click(object sender, RoutedEventArgs e) 
        {
            // A denied request shows a message and leaves the capture source unloaded.
            if (!CaptureDeviceConfiguration.RequestDeviceAccess())
            {
                MessageBox.Show("You must allow access to device");
            }
            else
            {
                var captureSource = new CaptureSource();
                captureSource.AudioCaptureDevice = CaptureDeviceConfiguration.GetDefaultAudioCaptureDevice();
                // With no video device, only audio is captured.
                captureSource.VideoCaptureDevice = null;
                sourceFilter.LoadAsync(captureSource);
            }
        }

        /// <summary>
        /// Choosing the file is what enables the play button. Cancelling the dialog leaves it
        /// disabled. A file chosen earlier is closed; while recording the file cannot be changed.
        /// </summary>
        private void File_Click(object sender, RoutedEventArgs e)
        {
            var saveFile = new SaveFileDialog();
            saveFile.Filter = "Wave file (*.wav)|*.wav";
            // Because the && short-circuits, the dialog is not even shown unless the graph is
            // stopped.
            if (graph.State == FilterState.Stopped && saveFile.ShowDialog() == true)
            {
                if (fileWriter.FileStream != null)
                    fileWriter.FileStream.Close();
                fileWriter.FileStream = saveFile.OpenFile();
                playButton.IsEnabled = true;
            }
        }
    }
}
