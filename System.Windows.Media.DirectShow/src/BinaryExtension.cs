/*
 * Reads and writes objects as packed binary fields by reflecting over their public instance
 * properties, handling int, uint, ushort, short and FourCC, with each FourCC stored as a 4-byte
 * int. WriteType and FillType both walk the properties in the order GetProperties returns them. A
 * value written by one therefore reads back through the other only when the same type is used on
 * both sides. Properties of any other type take no bytes on either side.
 */
using System;
using System.IO;
using System.Reflection;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// Binary i/o extension
    /// </summary>
    public static class BinaryExtension
    {
        /// <summary>
        /// Reads an entire type for a binary reader
        /// </summary>
        public static T FillType<T>(this BinaryReader reader) where T : new()
        {
            // With int.MaxValue as the limit, every supported property is read unless the stream
            // moves that many bytes.
            return FillType<T>(reader, int.MaxValue);
        }

        /// <summary>
        /// Writes an entire type to a binary reader.
        /// </summary>
        public static void WriteType(this BinaryWriter writer, object value)
        {
            PropertyInfo[] properties = value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo pi = properties[i];

                Type propType = pi.PropertyType;

                object v = pi.GetValue(value, null);

                if (propType == typeof(int))
                    writer.Write((int)v);

                if (propType == typeof(uint))
                    writer.Write((uint)v);

                if (propType == typeof(UInt16))
                    writer.Write((ushort)v);

                if (propType == typeof(Int16))
                    writer.Write((short)v);

                // FourCC is written as the 4-byte int it converts to.
                if (propType == typeof(FourCC))
                    writer.Write((int)(FourCC)v);
            }
        }

        /// <summary>
        /// Reads an entire type for a binary reader with a maximium limit.
        /// </summary>
        public static T FillType<T>(this BinaryReader reader, int maxRead) where T : new()
        {
            T t = new T();
            long start = reader.BaseStream.Position;
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo pi = properties[i];

                // The limit is checked before each field, not after, so the last field read may
                // run past it. With maxRead 6 and three int properties, positions 0 and 4 are
                // below 6 and get read, position 8 stops the loop, and 8 bytes are consumed.
                if (!(reader.BaseStream.Position - start < maxRead))
                    break;

                Type propType = pi.PropertyType;
                object value = null;
                if (propType == typeof(int))
                    value = reader.ReadInt32();

                if (propType == typeof(uint))
                    value = reader.ReadUInt32();

                if (propType == typeof(UInt16))
                    value = reader.ReadUInt16();

                if (propType == typeof(Int16))
                    value = reader.ReadInt16();

                if (propType == typeof(FourCC))
                    value = (FourCC)reader.ReadInt32();

                // Only a supported type yields a value; any other property keeps what the
                // parameterless constructor gave it.
                if (value != null)
                    pi.SetValue(t, value, null);
            }
            return t;
        }
    }
}
