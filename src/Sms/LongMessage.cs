/*
 * Parses one part of a concatenated SMS, whose content starts with a header holding the part count
 * and index, and gathers the parts per sender in MemoryCache.Default. The constructor parses the
 * part and stores it at once. GetContent then reports whether every part for that sender has
 * arrived and joins them in index order.
 */
using System;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using Raldatro.Framework.Log;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    class LongMessage
    {
        private string MergeKey(string number)
        {
            return String.Format("MessageLongContent:{0}", number);
        }

        ObjectCache Cache = MemoryCache.Default;

        public byte Length { get; private set; }
        public byte ElementId { get; private set; }
        public byte Count { get; private set; }
        public byte Index { get; private set; }

        public string Content { get; private set; }

        public LongMessage(string number, byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0) throw new ArgumentNullException("buffer");
            if (buffer[0] != 0x05 && buffer[0] != 0x06) throw new FormatException("buffer 的第一节字不在协议里。");

            Length = buffer[0];
            // Length is the header length, so the buffer must hold at least that many bytes plus
            // the length byte itself, e.g. 6 bytes for Length 5.
            if (buffer.Length < Length + 1) throw new ArgumentOutOfRangeException("buffer");

            ElementId = buffer[1];
            if (buffer[2] != (buffer[0] - 2)) throw new FormatException("buffer 的第三字节长度不对。");

            // The last two header bytes are count and index: with Length 5, Count is buffer[4],
            // Index is buffer[5], and text from buffer[6] on is decoded as big-endian UTF-16.
            Count = buffer[Length - 1];
            Index = buffer[Length];
            Content = Encoding.BigEndianUnicode.GetString(buffer, Length + 1, buffer.Length - Length - 1);

            Set(number, this.Content, this.Index, this.Count);
        }

        private string[] Get(string number)
        {
            object data = Cache.Get(MergeKey(number));

            if (data == null) return null;
            else return data as string[];
        }

        private void Set(string number, string content, byte index, byte count)
        {
            // A fresh array is started when none is cached, when the count differs, or when this
            // slot is already filled; index is 1-based, so 0 or a value above count throws
            // IndexOutOfRangeException.
            string[] list = Get(number);
            if (list == null) list = new string[count];
            if (list.Length != count) list = new string[count];
            if (list[index - 1] != null) list = new string[count];
            list[index - 1] = content;
            CacheItem item = new CacheItem(MergeKey(number), list);
            // Every stored part renews the one-minute absolute expiry for the whole set.
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = DateTime.Now.AddMinutes(1);         // 1 分钟有效
            Cache.Set(item, policy);
        }

        public bool GetContent(string number, out string message)
        {
            message = null;

            string[] list = Get(number);
            if (list == null) return false;
            if (list.Length == 0) return false;
            foreach (string item in list)
            {
                // One missing part means the message is incomplete; the parts stay cached either
                // way.
                if (item == null) return false;
            }

            message = String.Join("", list);
            return true;
        }

    }
}
