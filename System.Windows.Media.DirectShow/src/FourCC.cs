using System;
using System.Text;

namespace System.Windows.Media.DirectShow
{
    /// <summary>
    /// A four-character code, as read from a RIFF file (an int, first character in the low byte)
    /// or given as a string. An unset code reads "\0\0\0\0".
    /// </summary>
    public struct FourCC
    {
        string _value;

        public FourCC(string value)
        {
            _value = value;
        }

        public string Value
        {
            get { return _value ?? "\0\0\0\0"; }
        }

        public static implicit operator FourCC(string value)
        {
            return new FourCC(value);
        }

        public static implicit operator FourCC(int value)
        {
            return new FourCC(Encoding.GetEncoding("iso-8859-1").GetString(BitConverter.GetBytes(value)));
        }

        public static implicit operator string(FourCC value)
        {
            return value.Value;
        }

        /// <summary>
        /// The first four characters in the int's bytes, a shorter code padded with spaces.
        /// </summary>
        public static explicit operator int(FourCC value)
        {
            byte[] bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(value.Value.PadRight(4).Substring(0, 4));
            return BitConverter.ToInt32(bytes, 0);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
