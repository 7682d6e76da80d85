/*
 * Models one node of the AVI tree: a named list that holds child lists and chunks, so the
 * structure nests to any depth.
 */
using System.Collections.Generic;

namespace System.Windows.Media.DirectShow.Avi
{
    public class AviList
    {
        List<AviList> _lists;
        List<AviChunk> _chunks;

        public string Name { get; set; }
        
        /// <summary>
        /// Both collections are made on first access, so nodes that are never read keep them null
        /// and cost nothing.
        /// </summary>
        public List<AviList>  Lists 
        {
            get
            {
                if (_lists == null)
                    _lists = new List<AviList>();
                return _lists;
            }
        }

        public List<AviChunk> Chunks
        {
            get 
            {
                if (_chunks == null)
                    _chunks = new List<AviChunk>();
                return _chunks;
            }
        }

        /// <summary>
        /// Returns the node name, which may be null if it was never set.
        /// </summary>
        public override string ToString()
        {
 	         return Name;
        }
    }
}
