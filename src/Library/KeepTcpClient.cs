using Raldatro.Framework.Log;
using Raldatro.Framework.Network.LongOpenNet;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Raldatro.CardManager.RemoteService.NorraTro.Library
{
    /// <summary>
    /// 可重连的实现
    /// </summary>
    public class KeepTcpClient : IOpenClient
    {
        /// <summary>
        /// TCP客户端
        /// </summary>
        private IOpenClient TcpClient { get; set; }

        /// <summary>
        /// 获取创建客户端的函数
        /// </summary>
        private Func<IOpenClient> CreateClient { get; set; }

        /// <summary>
        /// 重试次数初值
        /// </summary>
        private uint RetryCountInitValue { get; set; }
        /// <summary>
        /// 重试次数
        /// </summary>
        private uint RetryCount { get; set; }

        /// <summary>
        /// 等待重连信号
        /// </summary>
        private AutoResetEvent Waiting { get; set; }

        /// <summary>
        /// 要连接的地址
        /// </summary>
        private IPEndPoint ConnectRemoteEP { get; set; }

        /// <summary>
        /// 线程锁
        /// </summary>
        private object Locker { get; set; }

        #region Client实现

        /// <summary>
        /// ID
        /// </summary>
        public long Id { get { return TcpClient.Id; } }

        /// <summary>
        /// 是否连接中
        /// </summary>
        public bool IsConnecting { get { return TcpClient != null && TcpClient.IsConnecting; } }

        /// <summary>
        /// 接口
        /// </summary>
        public Raldatro.Framework.Network.LongOpenNet.Sockets.ISocket Client { get { return TcpClient.Client; } }

        /// <summary>
        /// 对应的接收器
        /// </summary>
        public IReceiver Receiver { get { return TcpClient.Receiver; } set { TcpClient.Receiver = value; } }

        /// <summary>
        /// 发送、接收数据流
        /// </summary>
        public Stream Stream { get { return TcpClient.Stream; } set { TcpClient.Stream = value; } }

        /// <summary>
        /// 上次收到的消息时间
        /// </summary>
        public DateTime LastReceiveTime { get { return TcpClient.LastReceiveTime; } }

        /// <summary>
        /// 会话对象
        /// </summary>
        public object Session { get { return TcpClient.Session; } set { TcpClient.Session = value; } }

        /// <summary>
        /// 关闭原因
        /// </summary>
        public ConnectionCloseReason CloseReason { get { return TcpClient.CloseReason; } }

        /// <summary>
        /// 远程终结点
        /// </summary>
        public EndPoint RemoteEndPoint { get { return TcpClient.RemoteEndPoint; } set { TcpClient.RemoteEndPoint = value; } }

        /// <summary>
        /// 通道类型
        /// </summary>
        public ConnectionProtocolType Type { get { return TcpClient.Type; } }
        #endregion

        /// <summary>
        /// 初始化一个新可重连的客户端
        /// </summary>
        /// <param name="createClient"></param>
        /// <param name="retryCount"></param>
        public KeepTcpClient(Func<IOpenClient> createClient, uint retryCount = 1)
        {
            // Each connect attempt builds a fresh client through createClient, so the factory must
            // return a new, unconnected client on every call. retryCount is the number of attempts
            // Connect makes before rethrowing.
            CreateClient = createClient;
            RetryCountInitValue = retryCount;
            Locker = new object();
            // The budget is reset here and before each reconnect in Send, but not at the start of
            // Connect. A direct Connect call after failed attempts gets only what is left, and at
            // least one attempt.
            RetryCount = RetryCountInitValue;
            Waiting = new AutoResetEvent(false);
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="remoteEP"></param>
        public void Connect(IPEndPoint remoteEP)
        {
            // Remembered so that Send can reconnect to the same endpoint later.
            ConnectRemoteEP = remoteEP;
            // IsConnecting is false while TcpClient is null, so this loop also covers the very
            // first connection. The other members read TcpClient directly and need a Connect
            // first.
            while (!IsConnecting)
            {
                Logger.DebugFormat("连接 {0}:{1}", remoteEP.Address, remoteEP.Port);
                TcpClient = CreateClient();
                try
                {
                    TcpClient.Connect(remoteEP);
                }
                catch (LoginException)
                {
                    // Only login and socket failures are retried; any other exception leaves the
                    // loop at once. Example: retryCount 3 allows three attempts and rethrows the
                    // third failure; retryCount 0 allows one.
                    if (RetryCount <= 1)
                        throw;
                    RetryCount--;
                }
                catch (SocketException)
                {
                    if (RetryCount <= 1)
                        throw;
                    RetryCount--;
                }
            }
        }

        /// <summary>
        /// 异步连接
        /// </summary>
        /// <param name="remoteEP"></param>
        public void ConnectAsync(IPEndPoint remoteEP) { TcpClient.ConnectAsync(remoteEP); }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="reason"></param>
        public void Close(ConnectionCloseReason reason) { TcpClient.Close(reason); }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool Send(byte[] buffer) { return Send(buffer, 0, buffer.Length); }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool Send(byte[] buffer, int offset, int count)
        {
            // Only this overload, and Send(byte[]) which calls it, reconnect. SendAsync and the
            // other members use the current client as it is.
            if (!IsConnecting)
            {
                // A null endpoint means Connect was never called, so there is nothing to reconnect
                // to.
                if (ConnectRemoteEP == null)
                {
                    throw new LoginException("没有连接服务器。");
                }
                lock (Locker)
                {
                    // Checked again inside the lock so that threads queued behind a reconnect do
                    // not start a second one.
                    if (!IsConnecting)
                    {
                        // Each reconnect gets the full retry budget. Once it is spent, Connect
                        // rethrows to the caller of Send.
                        RetryCount = RetryCountInitValue;
                        Connect(ConnectRemoteEP);
                    }
                }
            }
            return TcpClient.Send(buffer, offset, count);
        }

        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="completed"></param>
        public void SendAsync(byte[] buffer, SendCallback completed = null) { TcpClient.SendAsync(buffer, completed); }

        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <param name="completed"></param>
        public void SendAsync(byte[] buffer, int offset, int count, SendCallback completed = null) { TcpClient.SendAsync(buffer, offset, count, completed); }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose() { TcpClient.Dispose(); }
    }

    /// <summary>
    /// Send throws this when no endpoint was ever given. Connect counts one from the wrapped client
    /// as a failed attempt, like a SocketException.
    /// </summary>
    public class LoginException : Exception
    {
        public LoginException(string message) : base(message) { }
    }
}
