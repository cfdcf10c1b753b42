/*
 * Stores settings as a sequence of text records: Serializer writes each value's UTF-8 byte count
 * in decimal, a comma, the bytes and a CR LF. Deserializer reads the same records back, converting
 * with the invariant culture. No field names are stored, so reader and writer must agree on the
 * order and number of calls. Composite values such as points, rectangles, colors, fonts and lists
 * are just consecutive records. Both classes close their stream on Dispose, and ConnectorInfo
 * pairs a name with a GUID and sorts by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.IO;
using System.Globalization;

namespace GALRANIA.Common
{
    internal class ConnectorInfo : IComparable
    {
        internal readonly string Name;
        internal readonly Guid Guid;

        internal ConnectorInfo(string name, Guid guid)
        {
            Name = name;
            Guid = guid;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(object obj)
        {
            // Sorting compares display names with the culture-sensitive string comparison.
            return ToString().CompareTo(obj.ToString());
        }
    }

    /// <summary>
    /// Writes settings as length-prefixed text values, in the format that Deserializer reads.
    /// </summary>
    public class Serializer : IDisposable
    {
        /// <summary>
        /// Ends every record and is skipped as two bytes on read.
        /// </summary>
        private static readonly byte[] Separator = { (byte)'\r', (byte)'\n' };

        private readonly BinaryWriter m_Writer;

        internal Serializer(Stream stream)
        {
            m_Writer = new BinaryWriter(stream);
        }

        ~Serializer()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (null != m_Writer)
            {
                // Closing the BinaryWriter flushes it and closes the underlying stream.
                m_Writer.Close();
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// Writes the decimal length digits, a comma, the UTF-8 bytes, then two separator bytes.
        /// </summary>
        internal void Write(string value)
        {
            byte[] data = Encoding.UTF8.GetBytes(value);
            // The prefix counts bytes, not characters, so "é" is written as "2," followed by its
            // two UTF-8 bytes.
            m_Writer.Write(Encoding.UTF8.GetBytes(data.Length.ToString(CultureInfo.InvariantCulture) + ","));
            m_Writer.Write(data);
            m_Writer.Write(Separator);
        }

        internal void Write(bool value)
        {
            Write(value.ToString(CultureInfo.InvariantCulture));
        }

        internal void Write(int value)
        {
            Write(value.ToString(CultureInfo.InvariantCulture));
        }

        internal void Write(DateTime value)
        {
            Write(value.ToString(CultureInfo.InvariantCulture));
        }

        internal void Write(Guid value)
        {
            Write(value.ToString());
        }

        /// <summary>
        /// Password version 1: Base64 over UTF-8, as ReadPassword reads it.
        /// </summary>
        internal void WritePassword(string value)
        {
            // The version record comes first so ReadPassword can choose a decoding.
            Write(1);
            Write(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
        }
    }

    /// <summary>
    /// Reads settings written as length-prefixed text values.
    /// </summary>
    public class Deserializer : IDisposable
    {
        private readonly BinaryReader m_Reader;

        internal Deserializer(Stream stream)
        {
            m_Reader = new BinaryReader(stream);
        }

        ~Deserializer()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (null != m_Reader)
            {
                m_Reader.Close();
            }
        }

        #endregion IDisposable Members

        internal string ReadString()
        {
            // Reads the decimal length one byte at a time until the comma; digits plus comma must
            // fit in 20 bytes.
            byte[] header = new byte[20];
            int len = 0;
            do 
            {
                m_Reader.Read(header, len, 1);
            }
            while ((',' != header[len]) && (20 != ++len));

            // If the stream ends before a comma, the unread header bytes stay zero, so the loop
            // runs to 20 and this throws.
            if (20 == len)
            {
                throw new InvalidDataException("Deserialization failed");
            }
            else
            {
                // Parses the digits before the comma; "3,abc\r\n" gives 3 and then reads "abc".
                int dataLength = Convert.ToInt32(Encoding.UTF8.GetString(header, 0, len));
                byte[] data = m_Reader.ReadBytes(dataLength);
                // skip the trailing separator
                m_Reader.ReadBytes(2);
                return Encoding.UTF8.GetString(data);
            }
        }

        internal bool ReadBoolean()
        {
            return Convert.ToBoolean(ReadString(), CultureInfo.InvariantCulture);
        }

        internal byte ReadByte()
        {
            return Convert.ToByte(ReadString(), CultureInfo.InvariantCulture);
        }

        internal short ReadInt16()
        {
            return Convert.ToInt16(ReadString(), CultureInfo.InvariantCulture);
        }

        internal int ReadInt32()
        {
            return Convert.ToInt32(ReadString(), CultureInfo.InvariantCulture);
        }

        internal float ReadSingle()
        {
            return Convert.ToSingle(ReadString(), CultureInfo.InvariantCulture);
        }

        internal decimal ReadDecimal()
        {
            return Convert.ToDecimal(ReadString(), CultureInfo.InvariantCulture);
        }

        internal DateTime ReadDate()
        {
            return Convert.ToDateTime(ReadString(), CultureInfo.InvariantCulture);
        }

        internal Guid ReadGuid()
        {
            return new Guid(ReadString());
        }

        internal Point ReadPoint()
        {
            // Arguments are evaluated left to right, so X is read before Y, as in each composite
            // reader below.
            return new Point(ReadInt32(), ReadInt32());
        }

        internal PointF ReadPointF()
        {
            return new PointF(ReadSingle(), ReadSingle());
        }

        internal Size ReadSize()
        {
            return new Size(ReadInt32(), ReadInt32());
        }

        internal SizeF ReadSizeF()
        {
            return new SizeF(ReadSingle(), ReadSingle());
        }

        internal Rectangle ReadRectangle()
        {
            // Record order is X, Y, Width, Height.
            return new Rectangle(ReadPoint(), ReadSize());
        }

        internal RectangleF ReadRectangleF()
        {
            return new RectangleF(ReadPointF(), ReadSizeF());
        }

        internal Color ReadColor()
        {
            // Record order is alpha, red, green, blue.
            return Color.FromArgb(ReadInt32(), ReadInt32(), ReadInt32(), ReadInt32());
        }

        internal Font ReadFont()
        {
            // Record order is family name, size, then style as an integer.
            return new Font(ReadString(), ReadSingle(), (FontStyle)ReadInt32());
        }

        internal byte[] ReadArrayByte()
        {
            return Convert.FromBase64String(ReadString());
        }

        internal string ReadPassword()
        {
            int passwordVersion = ReadInt32();
            string value = ReadString();
            switch (passwordVersion)
            {
                case 1: return Encoding.UTF8.GetString(Convert.FromBase64String(value));
                // An unknown version still consumes its value record, so later reads stay aligned,
                // but it returns an empty password.
                default: return string.Empty;
            }
        }

        internal string ReadBase64()
        {
            return FromBase64(ReadString());
        }

        internal string ReadPath()
        {
            return ExpandPathTag(ReadString());
        }

        internal List<short> ReadListInt16()
        {
            List<short> val = new List<short>();
            int entries = ReadInt32();
            // Runs exactly the stored count of times (3 gives 2, 1, 0); a zero or negative count
            // gives an empty list.
            while (0 <= --entries)
            {
                val.Add(ReadInt16());
            }
            return val;
        }

        internal List<int> ReadListInt32()
        {
            List<int> val = new List<int>();
            int entries = ReadInt32();
            while (0 <= --entries)
            {
                val.Add(ReadInt32());
            }
            return val;
        }

        internal List<string> ReadListString()
        {
            List<string> val = new List<string>();
            int entries = ReadInt32();
            while (0 <= --entries)
            {
                val.Add(ReadString());
            }
            return val;
        }

        internal string[] ReadArrayString()
        {
            return ReadListString().ToArray();
        }

        internal List<Point> ReadListPoint()
        {
            List<Point> val = new List<Point>();
            int entries = ReadInt32();
            while (0 <= --entries)
            {
                val.Add(ReadPoint());
            }
            return val;
        }

        internal NumberFormatInfo ReadNumberFormat()
        {
            int version = ReadInt32();
            if (0 == version)
            {
                // A new CultureInfo built from the current name is writable, so these assignments
                // do not alter the thread's culture; the number separators and digits then copy
                // the currency ones.
                NumberFormatInfo nfi = new CultureInfo(CultureInfo.CurrentCulture.Name).NumberFormat;
                nfi.CurrencySymbol = ReadString();
                nfi.CurrencyDecimalSeparator = ReadString();
                nfi.CurrencyDecimalDigits = ReadInt32();
                nfi.CurrencyGroupSeparator = ReadString();
                nfi.CurrencyPositivePattern = ReadInt32();
                nfi.CurrencyNegativePattern = ReadInt32();
                nfi.NumberDecimalSeparator = nfi.CurrencyDecimalSeparator;
                nfi.NumberDecimalDigits = nfi.CurrencyDecimalDigits;
                nfi.NumberGroupSeparator = nfi.CurrencyGroupSeparator;
                return nfi;
            }
            else
            {
                throw new Exception("Unexpected NumberFormatInfo format.");
            }
        }

        internal IDictionary<Guid, byte[]> ReadConnectorSettings()
        {
            IDictionary<Guid, byte[]> connectors = new Dictionary<Guid, byte[]>();
            int entries = ReadInt32();
            while (0 <= --entries)
            {
                Guid key = ReadGuid();
                int lenData = ReadInt32();
                // Each connector's data is raw bytes sized by the preceding length record, not a
                // text record, followed by the separator.
                byte[] data = m_Reader.ReadBytes(lenData);
                // skip the trailing separator
                m_Reader.ReadBytes(2);
                // A repeated GUID makes Dictionary.Add throw.
                connectors.Add(key, data);
            }
            return connectors;
        }

        internal static string ExpandPathTag(string taggedPath)
        {
            // Only values starting with '%' are expanded; empty or ordinary paths come back
            // unchanged.
            if ((0 < taggedPath.Length) && ('%' == taggedPath[0]))
            {
                foreach (Environment.SpecialFolder folder
                            in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    string key = string.Format("%{0}%", folder);
                    // Matches a special-folder tag case-insensitively at the start, so
                    // "%ApplicationData%\x" becomes that folder's path followed by "\x".
                    if (0 == String.Compare(key, 0, taggedPath, 0, key.Length, true))
                    {
                        return Environment.GetFolderPath(folder) + taggedPath.Substring(key.Length);
                    }
                }
                // A leading '%' that names no special folder is an error, not a literal path.
                throw new Exception(string.Format("Unexpected path tag: {0}", taggedPath));
            }
            return taggedPath;
        }

        private static string FromBase64(string base64Value)
        {
            // Decodes as UTF-16, unlike passwords, which use UTF-8.
            return Encoding.Unicode.GetString(Convert.FromBase64String(base64Value));
        }
    }
}
