// 替身（stand-in）：厂商框架的套接字接口，交给 System.Net.Sockets.Socket。
using System;
using System.Net;
using System.Net.Sockets;

namespace Raldatro.Framework.Network.LongOpenNet.Sockets
{
    public interface ISocket
    {
        void Bind(EndPoint localEP);
        void Connect(EndPoint remoteEP);
        Int32 Receive(Byte[] buffer);
        Int32 Send(Byte[] buffer, Int32 offset, Int32 count);
        void Close();
    }

    public static class SocketFactory
    {
        public static ISocket Create(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            return new SystemSocket(new Socket(addressFamily, socketType, protocolType));
        }

        class SystemSocket : ISocket
        {
            Socket Socket { get; set; }

            public SystemSocket(Socket socket)
            {
                Socket = socket;
            }

            public void Bind(EndPoint localEP) { Socket.Bind(localEP); }

            public void Connect(EndPoint remoteEP) { Socket.Connect(remoteEP); }

            public Int32 Receive(Byte[] buffer) { return Socket.Receive(buffer); }

            public Int32 Send(Byte[] buffer, Int32 offset, Int32 count) { return Socket.Send(buffer, offset, count, SocketFlags.None); }

            public void Close()
            {
                // 先关闭收发，阻塞中的 Receive 才会返回，对端也能看到连接已关
                try { Socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
                Socket.Close();
            }
        }
    }
}
