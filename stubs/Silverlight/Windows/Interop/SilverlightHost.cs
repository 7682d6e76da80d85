// Stand-in for Silverlight's System.Windows.Interop.SilverlightHost: the plug-in's source URI,
// here the current directory, so that a relative sample name resolves to a file there.
using System.IO;

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Uri Source
        {
            get { return new Uri(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar); }
        }
    }
}
