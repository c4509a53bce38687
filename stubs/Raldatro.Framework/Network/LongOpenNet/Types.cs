// 替身（stand-in）：厂商框架 LongOpenNet 的委托、枚举和接口，只含本插件用到的成员。
using System;
using System.IO;
using System.Net;
using Raldatro.Framework.Network.LongOpenNet.Sockets;

namespace Raldatro.Framework.Network.LongOpenNet
{
    public delegate void Callback(IConnection connection);

    public delegate void ReceiveCallback(IConnection connection, Stream stream);

    public delegate void SendCallback(IConnection connection, Boolean success);

    public enum ConnectionCloseReason
    {
        Unknown,
        /// <summary>
        /// 本端主动关闭
        /// </summary>
        Active,
        /// <summary>
        /// 对端关闭或连接出错
        /// </summary>
        Remote
    }

    public enum ConnectionProtocolType
    {
        Tcp
    }

    public enum Endian
    {
        Little,
        Big
    }

    public interface IConnection
    {
        Boolean Send(Byte[] buffer);
    }

    /// <summary>
    /// 接收器：把收到的字节交给 ReceiveCompleted。
    /// </summary>
    public interface IReceiver
    {
        Func<IConnection, Stream, Boolean> ReceiveCompleted { get; set; }

        void Receive(IConnection connection, Byte[] buffer, Int32 offset, Int32 count);
    }

    public interface IOpenClient : IConnection, IDisposable
    {
        Int64 Id { get; }
        Boolean IsConnecting { get; }
        ISocket Client { get; }
        IReceiver Receiver { get; set; }
        Stream Stream { get; set; }
        DateTime LastReceiveTime { get; }
        Object Session { get; set; }
        ConnectionCloseReason CloseReason { get; }
        EndPoint RemoteEndPoint { get; set; }
        ConnectionProtocolType Type { get; }
        void Connect(IPEndPoint remoteEP);
        void ConnectAsync(IPEndPoint remoteEP);
        void Close(ConnectionCloseReason reason);
        Boolean Send(Byte[] buffer, Int32 offset, Int32 count);
        void SendAsync(Byte[] buffer, SendCallback completed = null);
        void SendAsync(Byte[] buffer, Int32 offset, Int32 count, SendCallback completed = null);
    }
}
