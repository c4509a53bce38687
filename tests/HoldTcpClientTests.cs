/*
 * Runs KeepTcpClient and HoldTcpClient over real loopback sockets. KeepTcpClient gets a factory
 * for new clients and a retry figure, and the tests count the factory calls to see how many
 * attempts it makes. HoldTcpClient wraps one client with a heartbeat packet builder and timing
 * figures. A socket accepted by the test plays the far end and checks which bytes reach it and
 * when the link closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Raldatro.CardManager.RemoteService.NorraTro.Library;
using Raldatro.Framework.Network.LongOpenNet;
using Raldatro.Framework.Network.LongOpenNet.Data;
using Raldatro.Framework.Network.LongOpenNet.Receivers;
using Raldatro.Framework.Network.LongOpenNet.Sockets;
using Xunit;

namespace Raldatro.CardManager.RemoteService.NorraTro.Tests
{
    public class HoldTcpClientTests
    {
        static OpenTcpClient NewClient()
        {
            // Each call builds a new, unconnected client over a new socket, with a receive pool of
            // one 1024-byte buffer, so a factory can call it once per attempt.
            return new OpenTcpClient(SocketFactory.Create(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), new StreamPool(), new Receiver(), new SocketAsyncEventArgsPool(1024, 1));
        }

        [Fact]
        public void KeepTcpClientRethrowsOnceItsRetriesAreSpent()
        {
            // 关掉的端口，每次连接都被拒绝
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var remoteEP = (IPEndPoint)listener.LocalEndpoint;
            listener.Stop();
            var made = 0;
            Func<IOpenClient> create = () =>
            {
                // The cap makes a runaway retry loop fail fast with the wrong exception type
                // instead of hanging the test.
                if (++made > 10) throw new InvalidOperationException("重试不停");
                return NewClient();
            };
            var client = new KeepTcpClient(create, 3);
            Assert.Throws<SocketException>(() => client.Connect(remoteEP));
            // A retry figure of 3 gives three attempts in all, and the SocketException from the
            // last attempt reaches the caller.
            Assert.Equal(3, made);
            // 再连一次、或重试次数为 0，都只再试一次
            Assert.Throws<SocketException>(() => client.Connect(remoteEP));
            Assert.Throws<SocketException>(() => new KeepTcpClient(create, 0).Connect(remoteEP));
            // The count goes to 3 after the first Connect, to 4 after the second Connect and to 5
            // after the zero-retry client.
            Assert.Equal(5, made);
        }

        [Fact]
        public void QuietLineGetsHeartbeatsThenIsClosed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A single heartbeat byte, 0xAB, makes each heartbeat easy to count at the peer; the
            // last argument, 2, matches the two heartbeats the peer sees before the close.
            var client = new HoldTcpClient(NewClient(), () => new byte[] { 0xAB }, 100, 100, 2);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            using (var peer = listener.AcceptSocket())
            {
                // The timeout turns a client that never closes into a test failure instead of a
                // hang.
                peer.ReceiveTimeout = 5000;
                var buffer = new byte[16];
                var received = 0;
                int n;
                // 两次心跳之后没有回应，客户端关闭连接
                while ((n = peer.Receive(buffer, received, buffer.Length - received, SocketFlags.None)) > 0) received += n;
                Assert.Equal(new byte[] { 0xAB, 0xAB }, new ArraySegment<byte>(buffer, 0, received).ToArray());
                Assert.False(client.IsConnecting);
                // The close must be recorded as the client's own action, not as a remote drop.
                Assert.Equal(ConnectionCloseReason.Active, client.CloseReason);
            }
            listener.Stop();
        }

        [Fact]
        public void AnswerFromPeerPutsHeartbeatOff()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new HoldTcpClient(NewClient(), () => new byte[] { 0xAB }, 1000, 1000, 1);
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            using (var peer = listener.AcceptSocket())
            {
                var buffer = new byte[16];
                // The peer speaks every 250 ms for about 1.5 s, so the line is never quiet for
                // long; the client was set up with 1000 for both timing figures.
                for (int i = 0; i < 6; i++)
                {
                    Thread.Sleep(250);
                    peer.Send(new byte[] { 0x01 });
                }
                // Available counts the bytes waiting at the peer, so zero means no heartbeat was
                // sent while the peer kept talking.
                Assert.Equal(0, peer.Available);
                Assert.True(client.IsConnecting);
                // 对端不再说话，心跳才发出
                peer.ReceiveTimeout = 5000;
                // After the peer falls silent, exactly one heartbeat byte must arrive within the 5
                // s timeout.
                Assert.Equal(1, peer.Receive(buffer));
                Assert.Equal(0xAB, buffer[0]);
            }
            // The peer socket is already disposed by this point; closing the client here keeps it
            // from outliving the test.
            client.Close(ConnectionCloseReason.Active);
            listener.Stop();
        }
    }
}
