/*
 * Encoding and byte helpers used by Serializer. Strings go to and from GBK fields of fixed width
 * padded with zero bytes, or to and from big-endian UCS2 text, depending on a format byte. Lists
 * of byte arrays are concatenated into frames. Property length attributes are resolved here, with
 * variable lengths worked out against the object being processed.
 */
using Raldatro.CardManager.RemoteService.NorraTro.Library;
using Raldatro.CardManager.RemoteService.NorraTro.Sms.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    static class Extends
    {
        /// <summary>
        /// As a static constructor, it runs once before the first use of any member, so every GBK
        /// lookup below finds the encoding.
        /// </summary>
        static Extends()
        {
            // .NET 要先登记代码页编码，才能取到 GBK
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Concatenates the arrays in list order into one new array. An empty list gives an empty
        /// array.
        /// </summary>
        public static Byte[] Combine(this List<Byte[]> source)
        {
            if (source == null) throw new ArgumentNullException();
            var length = 0;
            for (int i = 0; i < source.Count; i++)
            {
                length += source[i].Length;
            }
            var buffer = new Byte[length];
            var start = 0;
            for (int i = 0; i < source.Count; i++)
            {
                Array.Copy(source[i], 0, buffer, start, source[i].Length);
                start += source[i].Length;
            }
            return buffer;
        }

        /// <summary>
        /// Encodes as GBK and zero-pads the result to exactly length bytes, and a null string
        /// becomes all zeros. For example, "AB" with length 6 gives 41 42 00 00 00 00. An encoding
        /// longer than length throws.
        /// </summary>
        public static Byte[] ToBytes(this String source, Int32 length)
        {
            if (source == null) source = String.Empty;
            var sourceBytes = Encoding.GetEncoding("GBK").GetBytes(source);
            if (sourceBytes.Length > length) throw new ArgumentOutOfRangeException();
            var returnBytes = new Byte[length];
            Array.Copy(sourceBytes, returnBytes, sourceBytes.Length);
            return returnBytes;
        }

        public static Byte[] StringToBytes(this String source, Byte format)
        {
            if (source == null) source = String.Empty;
            // UCS2 text is encoded as big-endian UTF-16 with no byte order mark; every other
            // format falls back to GBK.
            if (format == (Byte)Format.UCS2)
            {
                return Encoding.BigEndianUnicode.GetBytes(source);
            }
            return Encoding.GetEncoding("GBK").GetBytes(source);
        }

        /// <summary>
        /// Decodes only up to the first zero byte, which strips ToBytes' padding. A leading zero or
        /// an empty array yields an empty string.
        /// </summary>
        public static String BytesToString(this Byte[] source)
        {
            var length = source.Length;
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] == 0)
                {
                    length = i;
                    break;
                }
            }
            if (length == 0) return String.Empty;
            return Encoding.GetEncoding("GBK").GetString(source, 0, length);
        }

        /// <summary>
        /// For UCS2, leading bytes below 0x0A are skipped, except a zero directly before the first
        /// larger byte, which is kept as the high byte of the first character. For example, 05 00
        /// 41 starts decoding at index 1 and gives "A". If every byte is below 0x0A, the whole
        /// array is decoded. Other formats decode the whole array as GBK, zeros included.
        /// </summary>
        public static String BytesToString(this Byte[] source, Byte format)
        {
            if (source == null || source.Length == 0) return String.Empty;

            if (format == (Byte)Format.UCS2)
            {

                var startIndex = 0;
                var value = (byte)0xFF;
                for (Int32 i = 0; i < source.Length; i++)
                {
                    if (source[i] < 0x0A)
                    {
                        value = source[i];
                    }
                    else
                    {
                        if (value == 0)
                        {
                            startIndex = i - 1;
                        }
                        else
                        {
                            startIndex = i;
                        }
                        break;
                    }
                }
                return Encoding.BigEndianUnicode.GetString(source, startIndex, source.Length - startIndex);
            }
            return Encoding.GetEncoding("GBK").GetString(source);

        }

        /// <summary>
        /// Drops every zero byte, not just trailing ones, before GBK decoding, so 41 00 42 yields
        /// "AB".
        /// </summary>
        public static String IgnoreZeroBytesToString(this Byte[] source)
        {
            var list = new List<Byte>();
            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] > 0)
                {
                    list.Add(source[i]);
                }//end if
            }//end for
            if (list.Count == 0) return String.Empty;
            return Encoding.GetEncoding("GBK").GetString(list.ToArray());
        }

        /// <summary>
        /// Hashes the string's ASCII bytes with Md5Helper. Encoding.ASCII turns any non-ASCII
        /// character into '?' first.
        /// </summary>
        public static Byte[] Md5(this String source)
        {
            return new Md5Helper().ComputeHash(Encoding.ASCII.GetBytes(source));
        }

        /// <summary>
        /// Packs month, day, hour, minute and second as the decimal digits MMDDhhmmss. For example,
        /// 5 March 14:07:09 gives 305140709. The largest possible value, 1231235959, fits in a
        /// UInt32.
        /// </summary>
        public static UInt32 ToTimeStamp(this DateTime source)
        {
            return (UInt32)(source.Month * 100000000 + source.Day * 1000000 + source.Hour * 10000 + source.Minute * 100 + source.Second);
        }

        /// <summary>
        /// Accepts only a fixed LengthAttribute and throws when the property has none.
        /// </summary>
        public static LengthAttribute GetLengthAttribute(this PropertyInfo source)
        {
            var attribute = source.GetCustomAttribute<LengthAttribute>();
            if (attribute == null)
            {
                throw new ApplicationException($"{source.DeclaringType.FullName}.{source.Name} 字符串属性没有定义长度");
            }
            return attribute;
        }

        /// <summary>
        /// Prefers a fixed length. Otherwise it resolves the VarLengthAttribute against target's
        /// current values, so the count property must already hold its value.
        /// </summary>
        public static ILength GetLengthAttribute(this PropertyInfo source, Type type, Object target)
        {
            ILength attribute = source.GetCustomAttribute<LengthAttribute>();
            if (attribute == null)
            {
                var varLength = source.GetCustomAttribute<VarLengthAttribute>();
                if (varLength == null)
                {
                    throw new ApplicationException($"{source.DeclaringType.FullName}.{source.Name} 字符串属性没有定义长度");
                }
                varLength.SetLength(type, target);
                attribute = varLength;
            }
            return attribute;
        }

        /// <summary>
        /// Copies count bytes, starting at start, into a new array. Array.Copy throws if the range
        /// runs past the end of source.
        /// </summary>
        public static Byte[] GetBytes(this Byte[] source, UInt32 start, UInt32 count)
        {
            var buffer = new Byte[count];
            Array.Copy(source, start, buffer, 0, count);
            return buffer;
        }

        /// <summary>
        /// Reverses the array in place and returns the same array, which changes the caller's
        /// array. On a little-endian host this turns BitConverter output into big-endian order.
        /// </summary>
        public static Byte[] Reverse(this Byte[] source)
        {
            Array.Reverse(source);
            return source;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits and a space. The output file is a fixed
        /// directory prefix plus filename, and any existing file is overwritten.
        /// </summary>
        public static void WriteHexFile(this Byte[] source,String filename)
        {
            var writer = new System.IO.StreamWriter("E:\\" + filename, false);
            foreach (var item in source)
            {
                writer.Write(item.ToString("X2"));
                writer.Write(' ');
            }
            writer.Close();
        }
    }//end class
}
