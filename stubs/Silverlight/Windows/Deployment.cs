// Stand-in for Silverlight's System.Windows.Deployment: gives the plug-in's UI dispatcher.
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        static readonly Deployment current = new Deployment();
        /// <summary>
        /// Starts its own UI thread here, unlike Silverlight's plug-in thread.
        /// </summary>
        readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }
}
