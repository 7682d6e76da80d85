/*
 * Holds the top of a parsed AVI tree as a list of AviList nodes, created on first access.
 */
using System.Collections.Generic;
using System.Windows.Media.DirectShow;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviFile
    {
        List<AviList> _lists;

        /// <summary>
        /// The getter creates the list on first read, so callers never see null and can add to it
        /// directly.
        /// </summary>
        public List<AviList> Lists 
        {
            get
            {
                if (_lists == null)
                    _lists = new List<AviList>();
                return _lists;
            }
        }
    }
}
