/*
 * Converts message bodies and headers to and from big-endian frames by reflection. Serialize
 * encodes the body first so its length can go into the header, then puts the 12-byte header in
 * front. Deserialize reads the header and then the body from one shared ArrayReader, with each
 * property consuming bytes in the order GetProperties returns them. Strings and byte arrays need a
 * Length or VarLength attribute, UInt32 and Int32 take four big-endian bytes, and a Byte takes
 * one.
 */
using Raldatro.CardManager.RemoteService.NorraTro.Sms.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    static class Serializer
    {
        public static byte[] Serialize<TBody>(TBody body, SequenceGenerator generator) where TBody : IMessageBody
        {
            // Takes the next sequence number from generator for each frame.
            return Serializer.Serialize<TBody>(body, generator.Next());
        }

        public static byte[] Serialize<TBody>(TBody body, uint sequenceId) where TBody : IMessageBody
        {
            var bodyByte = GetBytes(body);
            var header = MessageHeader.Create(body, (uint)bodyByte.Length, sequenceId);
            var headerByte = GetBytes(header);

            var bytes = new List<byte[]>()
            {
                headerByte,
                bodyByte
            };

            return bytes.Combine();
        }

        static byte[] GetBytes<T>(T context)
        {
            var bytes = new List<byte[]>();
            // Properties are found from the static type T, not the runtime type. Get-only members
            // such as CommandId are skipped and reach the wire only through the header.
            var type = typeof(T);
            foreach (var item in type.GetProperties())
            {
                if (!item.CanRead || !item.CanWrite)
                    continue;

                var value = item.GetValue(context);
                if (item.PropertyType == typeof(String))
                {
                    // A null string is written as zero bytes of the declared width.
                    bytes.Add(((String)value).ToBytes(item.GetLengthAttribute(type, context).Length));
                    continue;
                }
                if (item.PropertyType == typeof(UInt32))
                {
                    // Reverse flips the new BitConverter array so the most significant byte comes
                    // first on a little-endian host.
                    bytes.Add(BitConverter.GetBytes((UInt32)value).Reverse());
                    continue;
                }
                if (item.PropertyType == typeof(Int32))
                {
                    bytes.Add(BitConverter.GetBytes((Int32)value).Reverse());
                    continue;
                }
                if (item.PropertyType == typeof(Byte))
                {
                    bytes.Add(new Byte[] { (Byte)value });
                    continue;
                }
                if (item.PropertyType == typeof(Byte[]))
                {
                    // Byte arrays are never padded. A null value, or a length that differs from
                    // the attribute, throws, so a VarLength array must match its count property.
                    if (value == null) throw new ApplicationException($"{typeof(T).FullName}.{item.Name} 的值为空。");
                    var source = (Byte[])value;
                    if (item.GetLengthAttribute(type, context).Length != source.Length)
                        throw new ApplicationException($"{typeof(T).FullName}.{item.Name} 的数组值长度与定义的不一致。");
                    bytes.Add(source);
                    continue;
                }

                throw new NotSupportedException($"{typeof(T).FullName}.{item.Name} 的类型 {item.PropertyType.FullName} 协义不支持。");
            }
            return bytes.Combine();
        }

        public static MessageHeader DeserializeHeader(byte[] buffer)
        {
            if (buffer.Length < 12) throw new ArgumentOutOfRangeException("buffer", "数组长度不足 12 位。");
            // The first four bytes, read big-endian, must equal the buffer length. For example, a
            // 39-byte frame must start with 00 00 00 27 in hex.
            if (buffer.Length != BitConverter.ToUInt32(buffer.GetBytes(0, 4).Reverse(), 0))
                throw new ArgumentOutOfRangeException("buffer", "数组和定义的长度不一致。");
            var reader = new ArrayReader<byte>(buffer);
            var header = new MessageHeader();
            SetDeserializeContext(header, reader);
            return header;
        }

        public static T DeserializeBody<T>(byte[] buffer) where T: new()
        {
            // Reads from the start of buffer, so buffer must hold body bytes only, without the
            // header. No length checks are made.
            var reader = new ArrayReader<byte>(buffer);
            var body = new T();
            SetDeserializeContext(body, reader);
            return body;
        }

        public static MessageHeader Deserialize<TBody>(byte[] buffer, TBody body)
        {
            if (buffer.Length < 12) throw new ArgumentOutOfRangeException("buffer", "数组长度不足 12 位。");
            if (buffer.Length != BitConverter.ToUInt32(buffer.GetBytes(0, 4).Reverse(), 0))
                throw new ArgumentOutOfRangeException("buffer", "数组和定义的长度不一致。");
            var reader = new ArrayReader<byte>(buffer);
            var header = new MessageHeader();
            SetDeserializeContext(header, reader);
            // Fills the caller's body from the same reader after the header, so the body starts at
            // offset 12.
            SetDeserializeContext(body, reader);
            return header;
        }

        static void SetDeserializeContext<T>(T context, ArrayReader<byte> reader)
        {
            var type = typeof(T);
            foreach (var item in type.GetProperties())
            {
                if (!item.CanRead || !item.CanWrite)
                    continue;


                if (item.PropertyType == typeof(String))
                {
                    // String fields are cut at the first zero byte, which drops ToBytes' padding.
                    item.SetValue(context, reader.Read(item.GetLengthAttribute(type, context).Length).BytesToString());
                    continue;
                }
                if (item.PropertyType == typeof(UInt32))
                {
                    item.SetValue(context, BitConverter.ToUInt32(reader.Read(4).Reverse(), 0));
                    continue;
                }
                if (item.PropertyType == typeof(Int32))
                {
                    item.SetValue(context, BitConverter.ToInt32(reader.Read(4).Reverse(), 0));
                    continue;
                }
                if (item.PropertyType == typeof(Byte))
                {
                    item.SetValue(context, reader.Read(1)[0]);
                    continue;
                }
                if (item.PropertyType == typeof(Byte[]))
                {
                    // For a VarLength array, an earlier iteration has already set the count
                    // property, and that value sets how many bytes are read.
                    item.SetValue(context, reader.Read(item.GetLengthAttribute(type, context).Length));
                    continue;
                }

                throw new NotSupportedException($"{typeof(T).FullName}.{item.Name} 的类型 {item.PropertyType.FullName} 协义不支持。");
            }
        }
    }//end class
}
