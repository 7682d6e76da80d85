/*
 * A node of the parsed AVI list tree: the parser names it from odml, strh or movi chunks, nests
 * sublists in Lists and adds header and format chunks to Chunks.
 */
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviList
    {
        private List<AviList> _lists;

        public string Name { get; set; }

        /// <summary>
        /// Created on first access, like Chunks, so callers can add to it without a null check.
        /// </summary>
        public List<AviList> Lists
        {
            get 
            {
                if (_lists == null)
                    this._lists = new List<AviList>();
                return _lists; 
            }
        }

        private List<AviChunk> _chunks;

        public List<AviChunk> Chunks
        {
            get
            {
                if (_chunks == null)
                    this._chunks = new List<AviChunk>();
                return _chunks;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
