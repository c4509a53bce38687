using Raldatro.Framework.Network.LongOpenNet;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Raldatro.CardManager.RemoteService.NorraTro.Library
{
    /// <summary>
    /// 可保活的实现
    /// </summary>
    public class HoldTcpClient : IOpenClient
    {
        /// <summary>
        /// Wraps an OpenTcpClient and adds a heartbeat. After login, a timer sends GetHoldMessage()
        /// whenever the line goes quiet. It closes the connection once RetryCount heartbeats in a
        /// row get no reply. All other members pass straight through to the wrapped client.
        /// </summary>
        private OpenTcpClient TcpClient { get; set; }

        /// <summary>
        /// 获取保持消息
        /// </summary>
        private Func<byte[]> GetHoldMessage { get; set; }

        /// <summary>
        /// 心跳
        /// </summary>
        private uint HeartTime { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        private uint Timeover { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        private uint RetryCount { get; set; }

        /// <summary>
        /// 重试次数初值
        /// </summary>
        private uint RetryCountInitValue { get; set; }

        /// <summary>
        /// 定时器
        /// </summary>
        private Timer Timer { get; set; }

        #region Client实现

        /// <summary>
        /// ID
        /// </summary>
        public long Id { get { return TcpClient.Id; } }

        /// <summary>
        /// 是否连接中
        /// </summary>
        public bool IsConnecting { get { return TcpClient.IsConnecting; } }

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
        /// 初始化一个新可保活的客户端
        /// </summary>
        /// <param name="client"></param>
        /// <param name="getHoldMessage"></param>
        /// <param name="heartTime">(ms)</param>
        /// <param name="timeover">(ms)</param>
        /// <param name="retryCount"></param>
        public HoldTcpClient(OpenTcpClient client, Func<byte[]> getHoldMessage, uint heartTime, uint timeover = 30000, uint retryCount = 1)
        {
            // heartTime is the quiet time before the first heartbeat and timeover is the gap
            // between later ones, both in milliseconds. Example: heartTime 60000, timeover 30000
            // and retryCount 1 on a silent line send one heartbeat at 60 s and close the
            // connection at 90 s.
            TcpClient = client;
            GetHoldMessage = getHoldMessage;
            HeartTime = heartTime;
            Timeover = timeover;
            RetryCountInitValue = retryCount;
            // The timer is created only in the login callback, so the receive handler relies on
            // login having happened first.
            client.LoginCallback += new Callback(Client_LoginCallback);
            client.ReceiveCompleted += new ReceiveCallback(Client_ReceiveCompleted);
        }

        /// <summary>
        /// 收到消息，重置定时器
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="stream"></param>
        private void Client_ReceiveCompleted(IConnection connection, Stream stream)
        {
            // Any received message moves the next tick to HeartTime from now and restores the full
            // retry budget, so heartbeats go out only while the peer is silent.
            Timer.Change(HeartTime, Timeover);

            RetryCount = RetryCountInitValue;
        }

        /// <summary>
        /// 登录后开始保活
        /// </summary>
        /// <param name="connection"></param>
        private void Client_LoginCallback(IConnection connection)
        {
            // Each login starts with the full budget and a new timer; the previous one is disposed.
            RetryCount = RetryCountInitValue;
            if (Timer != null) Timer.Dispose();
            Timer = new Timer(Timer_Callback, null, HeartTime, Timeover);
        }

        /// <summary>
        /// 超时使他发消息
        /// </summary>
        /// <param name="state"></param>
        private void Timer_Callback(object state)
        {
            // With retryCount 0 the first tick closes the connection without sending any
            // heartbeat.
            if (RetryCount == 0)
            {
                // The timer is disposed before closing so no further ticks are scheduled against
                // the closed client.
                Timer.Dispose();
                TcpClient.Close(ConnectionCloseReason.Active);
                return;
            }
            else
            {
                // Decremented only when non-zero, so the unsigned counter never wraps.
                RetryCount--;
            }
            TcpClient.Send(GetHoldMessage());
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="remoteEP"></param>
        public void Connect(IPEndPoint remoteEP) { TcpClient.Connect(remoteEP); }

        /// <summary>
        /// 异步连接
        /// </summary>
        /// <param name="remoteEP"></param>
        public void ConnectAsync(IPEndPoint remoteEP) { TcpClient.ConnectAsync(remoteEP); }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="reason"></param>
        public void Close(ConnectionCloseReason reason) { if (Timer != null) Timer.Dispose(); TcpClient.Close(reason); }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public bool Send(byte[] buffer) { return TcpClient.Send(buffer); }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool Send(byte[] buffer, int offset, int count) { return TcpClient.Send(buffer, offset, count); }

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
        public void Dispose() { if (Timer != null) Timer.Dispose(); TcpClient.Dispose(); }
    }
}
