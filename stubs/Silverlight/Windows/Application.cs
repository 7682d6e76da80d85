// Stand-in for Silverlight's System.Windows.Application: the plug-in hosts the application and
// does not run here. Only the members the library calls.
namespace System.Windows
{
    public class Application
    {
        static Application current;

        public Application()
        {
            current = this;
        }

        /// <summary>
        /// The running application; here one is made on first use, so it is never null.
        /// </summary>
        public static Application Current
        {
            get { return current ?? new Application(); }
        }

        /// <summary>
        /// Raised by the plug-in when the application shuts down; the stand-in never shuts down.
        /// </summary>
        public event EventHandler Exit;
    }
}
