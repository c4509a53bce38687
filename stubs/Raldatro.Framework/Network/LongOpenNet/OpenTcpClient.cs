// 替身（stand-in）：厂商框架的长连接 TCP 客户端：连接、后台接收、发送、察觉对端关闭。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Raldatro.Framework.Log;
using Raldatro.Framework.Network.LongOpenNet.Data;
using Raldatro.Framework.Network.LongOpenNet.Sockets;

namespace Raldatro.Framework.Network.LongOpenNet
{
    public class OpenTcpClient : IOpenClient
    {
        static Int64 LastId;

        IReceiver _Receiver;
        Int32 Closed;
        Object SendLocker = new Object();
        SocketAsyncEventArgsPool SaeaPool { get; set; }

        /// <summary>
        /// TCP 连接建立后引发。
        /// </summary>
        public event Callback LoginCallback;

        /// <summary>
        /// 连接关闭后引发，只引发一次。
        /// </summary>
        public event Callback LogoutCallback;

        public event ReceiveCallback ReceiveCompleted;

        /// <summary>
        /// client 可以为 null，由子类再设置 Client。
        /// </summary>
        public OpenTcpClient(ISocket client, StreamPool streamPool, IReceiver receiver, SocketAsyncEventArgsPool saeaPool)
        {
            Id = Interlocked.Increment(ref LastId);
            Client = client;
            SaeaPool = saeaPool;
            Receiver = receiver;
        }

        public Int64 Id { get; private set; }

        public Boolean IsConnecting { get; private set; }

        public ISocket Client { get; protected set; }

        public virtual IReceiver Receiver
        {
            get
            {
                return _Receiver;
            }

            set
            {
                _Receiver = value;
                if (value != null) value.ReceiveCompleted = Receiver_ReceiveCompleted;
            }
        }

        public Stream Stream { get; set; }

        public DateTime LastReceiveTime { get; private set; }

        public Object Session { get; set; }

        public ConnectionCloseReason CloseReason { get; private set; }

        public EndPoint RemoteEndPoint { get; set; }

        public ConnectionProtocolType Type { get { return ConnectionProtocolType.Tcp; } }

        Boolean Receiver_ReceiveCompleted(IConnection connection, Stream stream)
        {
            CallReceiveCompleted(connection, stream);
            return true;
        }

        protected void CallReceiveCompleted(IConnection connection, Stream stream)
        {
            if (ReceiveCompleted != null) ReceiveCompleted(connection, stream);
        }

        public virtual void Connect(IPEndPoint remoteEP)
        {
            Client.Connect(remoteEP);
            RemoteEndPoint = remoteEP;
            LastReceiveTime = DateTime.Now;
            IsConnecting = true;
            if (LoginCallback != null) LoginCallback(this);
            new Thread(ReceiveLoop) { IsBackground = true }.Start();
        }

        public void ConnectAsync(IPEndPoint remoteEP)
        {
            Task.Run(() => Connect(remoteEP));
        }

        void ReceiveLoop()
        {
            var buffer = SaeaPool.Take();
            while (IsConnecting)
            {
                Int32 count;
                try
                {
                    count = Client.Receive(buffer);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    count = 0;
                }
                if (count == 0) break;
                LastReceiveTime = DateTime.Now;
                try
                {
                    Receiver.Receive(this, buffer, 0, count);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.Message, ex);
                }
            }
            SaeaPool.Return(buffer);
            Close(ConnectionCloseReason.Remote);
        }

        public void Close(ConnectionCloseReason reason)
        {
            if (Interlocked.Exchange(ref Closed, 1) == 1) return;
            IsConnecting = false;
            CloseReason = reason;
            Client.Close();
            if (LogoutCallback != null) LogoutCallback(this);
        }

        public Boolean Send(Byte[] buffer)
        {
            return Send(buffer, 0, buffer.Length);
        }

        public Boolean Send(Byte[] buffer, Int32 offset, Int32 count)
        {
            if (!IsConnecting) return false;
            try
            {
                lock (SendLocker) Client.Send(buffer, offset, count);
                return true;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                Logger.Warn(ex.Message, ex);
                Close(ConnectionCloseReason.Remote);
                return false;
            }
        }

        public void SendAsync(Byte[] buffer, SendCallback completed = null)
        {
            SendAsync(buffer, 0, buffer.Length, completed);
        }

        public void SendAsync(Byte[] buffer, Int32 offset, Int32 count, SendCallback completed = null)
        {
            Task.Run(() =>
            {
                var success = Send(buffer, offset, count);
                if (completed != null) completed(this, success);
            });
        }

        public void Dispose()
        {
            Close(ConnectionCloseReason.Active);
        }
    }
}
