/*
 * Root of a parsed AVI file; its top-level lists are created on first access, so Lists is never
 * null.
 */
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviFile
    {
        private List<AviList> _lists;


        public List<AviList> Lists
        {
            get
            {
                if (_lists == null)
                    this._lists = new List<AviList>();
                return _lists;
            }
        }
    }
}
