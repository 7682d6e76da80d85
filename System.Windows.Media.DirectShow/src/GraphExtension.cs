using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Graph and sequence extensions
    /// </summary>
    public static class GraphExtension
    {
        /// <summary>
        /// Runs the action on each item that is a T; returns whether any item was.
        /// </summary>
        public static bool ExecuteAction<T>(this IEnumerable items, Action<T> action)
        {
            bool found = false;
            foreach (object item in items.Cast<object>().ToList())
            {
                if (item is T)
                {
                    found = true;
                    action((T)item);
                }
            }
            return found;
        }

        /// <summary>
        /// Flattens a tree, depth first: each item comes before its children.
        /// </summary>
        public static IEnumerable<T> ToFlat<T>(this IEnumerable<T> items, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in items)
            {
                yield return item;
                foreach (T child in children(item).ToFlat(children))
                    yield return child;
            }
        }

        /// <summary>
        /// The format as WriteType writes it, in hexadecimal: the codec private data of a stream.
        /// </summary>
        public static string ToCodecDataString(this IMediaTypeFormat format)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryWriter(stream).WriteType(format);
            return string.Concat(stream.ToArray().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Connects the first free output pin of source to an input pin of destination that
        /// accepts one of its media types.
        /// </summary>
        public static void ConnectFilters(this IFilterGraph graph, IBaseFilter source, IBaseFilter destination)
        {
            ConnectFilters(graph, source, destination, false);
        }

        /// <summary>
        /// Connects the free output pins of source, every one or only the first, each to an
        /// input pin of destination that accepts one of its media types.
        /// </summary>
        public static void ConnectFilters(this IFilterGraph graph, IBaseFilter source, IBaseFilter destination, bool connectAll)
        {
            ConnectFilters(graph, source, destination, connectAll, null);
        }

        /// <summary>
        /// Connects the first free output pin of source with a media type of that major type.
        /// </summary>
        public static void ConnectFilters(this IFilterGraph graph, IBaseFilter source, IBaseFilter destination, Guid majorType)
        {
            ConnectFilters(graph, source, destination, false, majorType);
        }

        static void ConnectFilters(IFilterGraph graph, IBaseFilter source, IBaseFilter destination, bool connectAll, Guid? majorType)
        {
            foreach (IPin pinOut in source.Pins.Where(p => p.Direction == PinDirection.Output && p.ConnectedPin == null).ToList())
            {
                foreach (AMMediaType mediaType in pinOut.MediaTypes.Where(t => majorType == null || t.MajorType == majorType).ToList())
                {
                    // A free input pin is taken before one that is already connected.
                    IPin pinIn = destination.Pins
                        .Where(p => p.Direction == PinDirection.Input && p.QueryAccept(mediaType))
                        .OrderBy(p => p.ConnectedPin != null)
                        .FirstOrDefault();
                    if (pinIn != null)
                    {
                        graph.ConnectDirect(pinOut, pinIn, mediaType);
                        if (!connectAll)
                            return;
                        break;
                    }
                }
            }
        }
    }
}
