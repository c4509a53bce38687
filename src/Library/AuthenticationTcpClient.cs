/*
 * Wraps a TCP client so that a connection counts as open only after a login exchange succeeds.
 * Each constructor creates the socket and subscribes to the base LoginCallback event, whose
 * handler sends the bytes from getLoginMessage. Until IsLogin is true, every completed receive is
 * treated as the login reply and handed to dealLoginResponseMessage. After that, receives are
 * forwarded through CallReceiveCompleted. Connect blocks on the Waiting event, which the receive
 * handler sets once a reply has been judged. If login has not succeeded within LoginTimeout,
 * Connect closes the connection and throws LoginException.
 */
using Raldatro.Framework.Network.LongOpenNet;
using Raldatro.Framework.Network.LongOpenNet.Data;
using Raldatro.Framework.Network.LongOpenNet.Receivers;
using Raldatro.Framework.Network.LongOpenNet.Sockets;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Raldatro.CardManager.RemoteService.NorraTro.Library
{
    /// <summary>
    /// 验证连接类。
    /// </summary>
    public class AuthenticationTcpClient : OpenTcpClient
    {
        /// <summary>
        /// Set only by the receive handler from the login reply's verdict. While it is false,
        /// incoming data is used as a login reply rather than forwarded.
        /// </summary>
        bool IsLogin { get; set; }

        /// <summary>
        /// Created unsignaled. The receive handler sets it after judging a login reply, which
        /// releases the Connect call waiting on it. As an auto-reset event, it returns to
        /// unsignaled after releasing one waiter.
        /// </summary>
        AutoResetEvent Waiting { get; set; }
        Func<Byte[]> GetLoginMessage { get; set; }
        Func<Byte[], Boolean> DealLoginResponseMessage { get; set; }
        public event Callback AuthenticatedCallback;

        /// <summary>
        /// 获取或设置登录超时时间，单位：毫秒。
        /// </summary>
        public Int32 LoginTimeout { get; set; }

        /// <summary>
        /// Assigning a receiver replaces its ReceiveCompleted delegate rather than adding to it.
        /// Any handler set earlier on that receiver is dropped, and all of its data goes through
        /// the login gate first.
        /// </summary>
        public override IReceiver Receiver
        {
            get
            {
                return base.Receiver;
            }

            set
            {
                base.Receiver = value;
                this.Receiver.ReceiveCompleted = Receiver_ReceiveCompleted;
            }
        }

        /// <summary>
        /// 初始化连接类。
        /// </summary>
        /// <param name="localEP"></param>
        /// <param name="getLoginMessage">用于获取连接认证的消息。</param>
        /// <param name="dealLoginResponseMessage">处理连接认证的响应消息。</param>
        public AuthenticationTcpClient(IPEndPoint localEP, StreamPool streamPool, SocketAsyncEventArgsPool saeaPool, Func<Byte[]> getLoginMessage, Func<Byte[], Boolean> dealLoginResponseMessage)
            : base(null, streamPool, new Receiver(), saeaPool)
        {
            if (localEP == null) throw new ArgumentNullException("localEP");
            if (getLoginMessage == null) throw new ArgumentNullException("getLoginMessage");

            this.Waiting = new AutoResetEvent(false);
            // Login waits default to 30 000 ms unless the caller changes LoginTimeout after
            // construction.
            this.LoginTimeout = 30 * 1000;
            this.Client = SocketFactory.Create(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // The socket is bound to localEP right after it is created, so the connection uses
            // that local address and port.
            this.Client.Bind(localEP);
            this.LoginCallback += AuthenticationTcpClient_LoginCallback;
            this.GetLoginMessage = getLoginMessage;
            this.DealLoginResponseMessage = dealLoginResponseMessage;
        }

        /// <summary>
        /// Defaults to an IPv4 socket by delegating to the address-family constructor.
        /// </summary>
        public AuthenticationTcpClient(StreamPool streamPool, SocketAsyncEventArgsPool saeaPool, Func<Byte[]> getLoginMessage, Func<Byte[], Boolean> dealLoginResponseMessage)
            : this(AddressFamily.InterNetwork, streamPool, saeaPool, getLoginMessage, dealLoginResponseMessage) { }

        public AuthenticationTcpClient(AddressFamily family, StreamPool streamPool, SocketAsyncEventArgsPool saeaPool, Func<Byte[]> getLoginMessage, Func<Byte[], Boolean> dealLoginResponseMessage)
            : base(null, streamPool, new Receiver(), saeaPool)
        {
            // Only IPv4 and IPv6 are accepted. The socket here is created but not bound.
            if (family != AddressFamily.InterNetwork && family != AddressFamily.InterNetworkV6)
                throw new ArgumentException("net_protocol_invalid_family", "family");
            if (getLoginMessage == null) throw new ArgumentNullException("getLoginMessage");

            this.Waiting = new AutoResetEvent(false);
            this.LoginTimeout = 30 * 1000;
            this.Client = SocketFactory.Create(family, SocketType.Stream, ProtocolType.Tcp);
            this.LoginCallback += AuthenticationTcpClient_LoginCallback;
            this.GetLoginMessage = getLoginMessage;
            this.DealLoginResponseMessage = dealLoginResponseMessage;
        }

        void AuthenticationTcpClient_LoginCallback(IConnection connection)
        {
            // The login message is produced fresh each time the base class raises LoginCallback
            // for a connection.
            connection.Send(GetLoginMessage());
        }

        bool Receiver_ReceiveCompleted(IConnection connection, System.IO.Stream stream)
        {
            if (this.IsLogin)
            {
                this.CallReceiveCompleted(connection, stream);
            }
            else
            {
                // The whole stream is taken as one login reply, with the buffer sized to the
                // stream's length.
                var buffer = new Byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                this.IsLogin = DealLoginResponseMessage(buffer);
                if (!this.IsLogin)
                {
                    // A rejected login closes the connection. Connect then sees IsLogin as false
                    // and throws.
                    Close(default(ConnectionCloseReason));
                }
                else
                {
                    CallAuthenticatedCallback();
                }
                // Set on both outcomes, so Connect returns or throws without waiting out the full
                // timeout.
                Waiting.Set();
            }
            return true;
        }

        protected void CallAuthenticatedCallback()
        {
            // Raised with this client as the argument, and only after IsLogin is already true.
            if (AuthenticatedCallback != null) AuthenticatedCallback(this);
        }

        public override void Connect(IPEndPoint remoteEP)
        {
            base.Connect(remoteEP);
            // The wait's result is ignored; on timeout IsLogin is still false, so the connection
            // is closed and the same exception is thrown.
            Waiting.WaitOne(this.LoginTimeout);
            if (!IsLogin)
            {
                Close(default(ConnectionCloseReason));
                throw new LoginException("登录失败");
            }
        }
    }
}
