// 替身（stand-in）：厂商框架的接收器。
using System;
using System.IO;
using Raldatro.Framework.Log;

namespace Raldatro.Framework.Network.LongOpenNet.Receivers
{
    /// <summary>
    /// 收到一块就交出一块。
    /// </summary>
    public class Receiver : IReceiver
    {
        public Func<IConnection, Stream, Boolean> ReceiveCompleted { get; set; }

        public virtual void Receive(IConnection connection, Byte[] buffer, Int32 offset, Int32 count)
        {
            if (ReceiveCompleted == null) return;
            try
            {
                ReceiveCompleted(connection, new MemoryStream(buffer, offset, count, false));
            }
            catch (Exception ex)
            {
                // 处理者出错只记日志，接收继续
                Logger.Warn(ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// 把字节流切成整帧：帧的前 LengthSize 个字节按 Endia 字节序给出整帧长度。
    /// </summary>
    public class SpliceStructReceiver : Receiver
    {
        Int32 LengthSize { get; set; }
        MemoryStream Pending { get; set; }

        public Endian Endia { get; set; }

        public SpliceStructReceiver(Int32 lengthSize)
        {
            LengthSize = lengthSize;
            Pending = new MemoryStream();
        }

        public override void Receive(IConnection connection, Byte[] buffer, Int32 offset, Int32 count)
        {
            Pending.Write(buffer, offset, count);
            var data = Pending.GetBuffer();
            var length = (Int32)Pending.Length;
            var start = 0;
            while (length - start >= LengthSize)
            {
                Int32 frame = 0;
                for (int i = 0; i < LengthSize; i++)
                {
                    var index = Endia == Endian.Big ? start + i : start + LengthSize - 1 - i;
                    frame = (frame << 8) | data[index];
                }
                if (frame < LengthSize)
                {
                    Pending = new MemoryStream();
                    throw new InvalidDataException(String.Format("帧长度 {0} 无效", frame));
                }
                if (length - start < frame) break;
                base.Receive(connection, data, start, frame);
                start += frame;
            }
            // 留下不完整的帧，等下一块
            var rest = new MemoryStream();
            rest.Write(data, start, length - start);
            Pending = rest;
        }
    }
}
