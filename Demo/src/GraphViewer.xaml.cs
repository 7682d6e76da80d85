/*
 * Hosts the playback controls for a filter graph that a page builds. SetGraph subscribes to the
 * graph's media events and to the load completion of each source filter, sizes the source rows and
 * adds each filter's UI element to the media container. Later handlers find filters again by
 * interface through GetFiltersByInterface. Loading a source shows a wait panel until LoadCompleted
 * restores the controls or reports an error. File sink streams are opened on play and disposed
 * when the graph stops or completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading;
using System.Windows.Media.DirectShow;

namespace Demo
{
    public partial class GraphViewer : UserControl
    {
        /// <summary>
        /// Set by SetGraph, and every handler below dereferences it, so SetGraph must be called
        /// before any button or list event fires.
        /// </summary>
        FilterGraph graph;

        public GraphViewer()
        {
            InitializeComponent();
        }

        public void SetGraph(FilterGraph graph, params Uri[] sources)
        {
            this.graph = graph;
            this.graph.MediaEvent += graph_MediaEvent;

            // Both source rows are reset to the default GridLength, and only a row whose kind of
            // source exists is stretched to star height below.
            this.sourceGrid.RowDefinitions[0].Height = new GridLength();
            this.sourceGrid.RowDefinitions[1].Height = new GridLength();

            // Only URI sources set this flag, so a graph with just stream sources shows its
            // controls at once, while one with URI sources keeps them hidden until a sample has
            // loaded.
            bool hasFilters = false;
            
            foreach (IUriSourceFilter uriSource in this.GetFiltersByInterface<IUriSourceFilter>())
            {
                hasFilters = true;
                uriSource.LoadCompleted += this.uriSource_LoadCompleted;
                this.sourcePanel.Visibility = Visibility.Visible;
                this.sourceGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            }

            // A filter that implements both interfaces is left out here because the first loop
            // already subscribed it; without the filter it would get the handler twice.
            foreach (IStreamSourceFilter streamSource in this.GetFiltersByInterface<IStreamSourceFilter>().Where(t => !(t is IUriSourceFilter)))
            {
                streamSource.LoadCompleted += this.uriSource_LoadCompleted;
                this.sourcePanel.Visibility = Visibility.Visible;
                this.sourceGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            }

            if (hasFilters)
            {
                this.controlPanel.Visibility = Visibility.Collapsed;
                this.waitPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.controlPanel.Visibility = Visibility.Visible;
                this.waitPanel.Visibility = Visibility.Collapsed;
            }

            foreach (IUIElement uiElement in this.GetFiltersByInterface<IUIElement>())
            {
                UIElement visual = uiElement.UIElement;
                this.mediaContainer.Children.Add(visual);
            }

            // With a null sources array, as CapturePage passes, the sample list gets no items.
            this.samples.ItemsSource = sources;
        }

        private IEnumerable<T> GetFiltersByInterface<T>()
        {
            return (this.graph.Filters.Where(f => f is T)).Cast<T>();
        }

        void uriSource_LoadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                this.graph.StopAsync();
                ErrorWindow win = new ErrorWindow(e.Error);
                win.Show();
            }
            else
            {
                this.controlPanel.Visibility = Visibility.Visible;
                this.waitPanel.Visibility = Visibility.Collapsed;
            }
        }

        void graph_MediaEvent(object sender, MediaEventArgs e)
        {
            switch (e.Notification)
            {
                case MediaNotification.Error:
                    this.graph.StopAsync();
                    Exception ex = ((ErrorEventArgs)e).Error;
                    // A DirectShowException that carries an inner exception is unwrapped, so the
                    // window shows the underlying exception's message and stack trace.
                    if (ex is DirectShowException && ex.InnerException != null)
                        ex = ex.InnerException;
                    ErrorWindow win = new ErrorWindow(ex);
                    win.Show();
                    break;
                case MediaNotification.Stopping:
                    this.graph.StopAsync();
                    break;
                // A stop, by the user or after an error, disposes the file sink streams too, so
                // written data is flushed.
                case MediaNotification.Stopped:
                    foreach (IFileSinkFilter fileSink in this.GetFiltersByInterface<IFileSinkFilter>())
                        if (fileSink.FileStream != null)
                            fileSink.FileStream.Dispose();
                    break;
                case MediaNotification.Complete:
                    // Set for each sink found, even one without a stream, so the message shows
                    // whenever the graph has any file sink.
                    bool isFileSink = false;
                    foreach (IFileSinkFilter fileSink in this.GetFiltersByInterface<IFileSinkFilter>())
                    {
                        if (fileSink.FileStream != null)
                            fileSink.FileStream.Dispose();
                        isFileSink = true;
                    }
                    if (isFileSink)
                        MessageBox.Show("Write operation done");
                    break;
            }
        }

        /// <summary>
        /// With file sinks present a stopped graph needs a target first; cancelling the dialog
        /// leaves the graph not running. A paused graph resumes into the streams it has.
        /// </summary>
        private void Play_Click(object sender, RoutedEventArgs e)
        {
            List<IFileSinkFilter> fileSinks = this.GetFiltersByInterface<IFileSinkFilter>().ToList();
            if (fileSinks.Count > 0 && this.graph.State == FilterState.Stopped)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                if (sfd.ShowDialog().GetValueOrDefault())
                {
                    foreach (IFileSinkFilter fileSink in fileSinks)
                        fileSink.FileStream = sfd.OpenFile();
                }
                else
                    return;
            }   
            this.graph.RunAsync();
        }

        private void Pause_Click(object sender, RoutedEventArgs e)
        {
            this.graph.PauseAsync();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            this.graph.StopAsync();
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // The local-source option is checked before the dialog opens, so it stays checked even
            // if the dialog is cancelled.
            this.localSource.IsChecked = true;

            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                this.graph.StopAsync();
                // Blocks the UI thread for 500 ms between the asynchronous stop request and the
                // new load.
                Thread.Sleep(500);
                // Unlike the second loop in SetGraph, nothing is excluded here, so every
                // IStreamSourceFilter, URI sources included, gets its own OpenRead stream of the
                // chosen file.
                foreach (IStreamSourceFilter mediaSource in this.GetFiltersByInterface<IStreamSourceFilter>())
                    mediaSource.LoadAsync(ofd.File.OpenRead());
            }
        }

        private void samples_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.sampleSource.IsChecked = true;

            this.graph.StopAsync();
            Thread.Sleep(500);
            this.controlPanel.Visibility = Visibility.Collapsed;
            // The wait panel stays up until uriSource_LoadCompleted, subscribed in SetGraph,
            // restores the controls or shows the error.
            this.waitPanel.Visibility = Visibility.Visible;
            foreach (IUriSourceFilter mediaSource in this.GetFiltersByInterface<IUriSourceFilter>())
                mediaSource.LoadAsync((Uri)this.samples.SelectedItem);
        }
    }
}
