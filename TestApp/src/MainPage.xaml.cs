/*
 * Plays a WAV file bundled with the app through a bar visualization to the renderer. A tee copies
 * the same stream to a WAV writer that saves it to a user-chosen file. Loading starts in the
 * constructor. Load completion wires the source into the tee, and the tee feeds two branches:
 * visualization to renderer, and WAV writer to file writer. The graph runs only when Play has
 * opened a target file. Notifications stop the graph on completion and close the file on user
 * abort.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.DirectShow.Avi;
using System.Windows.Media.DirectShow.Filters;
using System.Windows.Media.DirectShow.Ogg;
using System.Windows.Media.DirectShow;
using System.Windows.Media.DirectShow.UI;
using System.ComponentModel;

namespace Test
{
    public partial class MainPage : UserControl
    {
        FilterGraph graph;
        WaveWriter wavWriter;
        FileWriter fileWriter;
        WaveSourceParser sourceFilter;
        VideoAudioRenderer videoAudioRenderer;
        AudioVisualization audioVisualization;
        IBaseFilter infTee;

        public MainPage()
        {
            InitializeComponent();

            graph = new FilterGraph();
            graph.MediaEvent += new EventHandler<MediaEventArgs>(graph_MediaEvent);

            videoAudioRenderer = new VideoAudioRenderer();
            graph.AddFilter("render", videoAudioRenderer);

            sourceFilter = new WaveSourceParser();
            sourceFilter.LoadCompleted += new AsyncCompletedEventHandler(sourceFilter_LoadCompleted);
            // Loading starts before the source is even added to the graph. The connections wait
            // for the LoadCompleted event, and running waits for Play.
            sourceFilter.LoadAsync(new Uri("test1.wav", UriKind.Relative));
            graph.AddFilter("source", sourceFilter);

            Visualization visualization = new BarVisualization();
            audioVisualization = new AudioVisualization(visualization);
            v.Child = audioVisualization.UIElement;
            graph.AddFilter("av", audioVisualization);

            // The tee is held only as IBaseFilter because it is used solely as a connection
            // endpoint.
            infTee = new PinTee();
            graph.AddFilter("ip", infTee);

            wavWriter = new WaveWriter();
            graph.AddFilter("wav writer", wavWriter);

            fileWriter = new FileWriter();
            graph.AddFilter("file writer", fileWriter);
        }

        void sourceFilter_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            graph.ConnectFilters(sourceFilter, infTee);
            // The tee is connected twice, once to the visualization branch and once to the writer
            // branch, so both receive the same stream.
            graph.ConnectFilters(infTee, audioVisualization);
            graph.ConnectFilters(infTee, wavWriter);
            graph.ConnectFilters(audioVisualization, videoAudioRenderer);
            graph.ConnectFilters(wavWriter, fileWriter);
        }


        void graph_MediaEvent(object sender, MediaEventArgs e)
        {
            switch (e.Notification)
            {
                case MediaNotification.EC_COMPLETE:
                    graph.StopAsync();
                    break;
                case MediaNotification.EC_USERABORT:
                    // This closes the stream opened in Play_Click. A later Play opens a fresh file
                    // once the graph is stopped.
                    fileWriter.FileStream.Close();
                    MessageBox.Show("Done!");
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            graph.StopAsync();
        }

        /// <summary>
        /// Running pauses and Paused resumes; a stopped graph is started only by Play, which opens
        /// the target file.
        /// </summary>
        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            if (graph.State == FilterState.Running)
                graph.PauseAsync();
            else if (graph.State == FilterState.Paused)
                graph.RunAsync();
        }

        /// <summary>
        /// The graph only runs once a target file is open, because the writer branch needs a
        /// stream. Cancelling the dialog leaves the graph idle, and a graph not yet stopped keeps
        /// the stream it writes to.
        /// </summary>
        private void Play_Click(object sender, RoutedEventArgs e)
        {
            var saveFile = new SaveFileDialog();
            saveFile.Filter = "Wave file (*.wav)|*.wav";
            // Because the && short-circuits, the dialog is not shown at all unless the graph is
            // stopped.
            if (graph.State == FilterState.Stopped && saveFile.ShowDialog() == true)
            {
                fileWriter.FileStream = saveFile.OpenFile();
                graph.RunAsync();
            }
        }
    }
}
