// 替身（stand-in）：厂商框架的接收缓冲池。
using System;
using System.Collections.Concurrent;

namespace Raldatro.Framework.Network.LongOpenNet
{
    public class SocketAsyncEventArgsPool
    {
        Int32 BufferSize { get; set; }
        ConcurrentBag<Byte[]> Buffers { get; set; }

        public SocketAsyncEventArgsPool(Int32 bufferSize, Int32 count)
        {
            BufferSize = bufferSize;
            Buffers = new ConcurrentBag<Byte[]>();
            for (int i = 0; i < count; i++) Buffers.Add(new Byte[bufferSize]);
        }

        public Byte[] Take()
        {
            Byte[] buffer;
            return Buffers.TryTake(out buffer) ? buffer : new Byte[BufferSize];
        }

        public void Return(Byte[] buffer)
        {
            Buffers.Add(buffer);
        }
    }
}
