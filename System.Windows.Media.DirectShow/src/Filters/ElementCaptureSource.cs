using System.Diagnostics;
using System.Threading;
using System.Windows.Media.DirectShow.Pins;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.DirectShow.Filters
{
    /// <summary>
    /// Live video source: while running, renders a UI element on the UI thread at a frame rate
    /// and delivers each frame, 32-bit ARGB pixels, as one sample.
    /// </summary>
    public class ElementCaptureSource : BaseFilter
    {
        CaptureOutputPin _outputPin;
        AMMediaType mediaType;
        BitmapInfoHeader format;
        FrameworkElement _element;
        int _framesPerSecond;

        public ElementCaptureSource()
        {
            format = new BitmapInfoHeader() { Size = 40, Planes = 1, BitCount = 32 };
            mediaType = new AMMediaType();
            mediaType.MajorType = MediaMajorTypes.Video;
            mediaType.SubType = MediaSubTypes.ARGB;
            mediaType.FourCC = "RGBA";
            mediaType.FixedSizeSamples = true;
            mediaType.Format = format;
            Pins.Add(_outputPin = new CaptureOutputPin(this, "Capture output", mediaType));
        }

        public override string Name
        {
            get { return "Element Capture Source"; }
        }

        /// <summary>
        /// The format takes the element's laid-out size, so the element is laid out first. The
        /// media type is the one the pin was connected with, so a connection made before sees
        /// the size too.
        /// </summary>
        public void SetElement(FrameworkElement element, int framesPerSecond)
        {
            _element = element;
            _framesPerSecond = framesPerSecond;
            format.Width = (int)element.ActualWidth;
            format.Height = (int)element.ActualHeight;
            format.SizeImage = format.Width * format.Height * 4;
            mediaType.SampleSize = format.SizeImage;
            _outputPin.BufferSize = format.SizeImage;
        }

        /// <summary>
        /// This filter requires an element to run
        /// </summary>
        protected override void RunInternal(TimeSpan start)
        {
            if (_element == null)
                throw new InvalidOperationException("No element set for this filter");

            base.RunInternal(start);
            if (State != FilterState.Paused)
                QueueWork(Capture);
        }

        /// <summary>
        /// Frame n is rendered at n / framesPerSecond from the start of the run and stamped with
        /// that time, unless paused then; the loop ends when the filter stops (Stop aborts it).
        /// </summary>
        private void Capture(object state)
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (long frame = 0; State != FilterState.Stopped; frame++)
            {
                if (State == FilterState.Running)
                {
                    int[] pixels = null;
                    Graph.Dispatcher.Invoke(() => pixels = new WriteableBitmap(_element, null).Pixels);
                    _outputPin.Deliver(pixels, pixels.Length * 4, FrameTime(frame), FrameTime(frame + 1));
                }

                TimeSpan wait = FrameTime(frame + 1) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
        }

        private TimeSpan FrameTime(long frame)
        {
            return TimeSpan.FromTicks(frame * TimeSpan.TicksPerSecond / _framesPerSecond);
        }
    }
}
