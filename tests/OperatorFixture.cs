/*
 * Starts the Operator web server and gateway once for every test class in the "Operator"
 * collection and builds Service objects pointed at both. The settings come from operator.json in
 * the test output folder. The two ports are replaced with free loopback ports before either server
 * starts, so the file never decides the ports. Dispose stops both servers.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Operator;
using Xunit;

namespace Raldatro.CardManager.RemoteService.NorraTro.Tests
{
    /// <summary>
    /// 在本进程里、空闲的回环端口上开运营商替身。
    /// </summary>
    public class OperatorFixture : IDisposable
    {
        public OperatorData Data { get; private set; }
        public WebServer Web { get; private set; }
        /// <summary>
        /// The setter is public so a test can replace the gateway; Dispose then stops the
        /// replacement rather than the first gateway.
        /// </summary>
        public Gateway Gateway { get; set; }

        public OperatorFixture()
        {
            Data = OperatorData.Load(Path.Combine(AppContext.BaseDirectory, "operator.json"));
            Data.WebPort = FreePort();
            Data.GatewayPort = FreePort();
            Web = new WebServer(Data);
            Web.Start();
            Gateway = new Gateway(Data);
            Gateway.Start();
        }

        /// <summary>
        /// Port 0 asks the system for any free port, and the listener is stopped at once so a
        /// server can bind that port next.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public Service NewService(string password = null, string gatewayKey = null)
        {
            // A null password or gateway key falls back to the value in operator.json, so a test
            // names only the value it wants to be wrong.
            return new Service(Data.AppId, password ?? Data.Password, "http://127.0.0.1:" + Data.WebPort, "127.0.0.1", Data.GatewayPort,
                "svc", gatewayKey ?? Data.Secret, Data.SpCode, "1064899");
        }

        public void Dispose()
        {
            Web.Stop();
            Gateway.Stop();
        }
    }

    /// <summary>
    /// The name must match the [Collection("Operator")] attribute; xUnit then builds one
    /// OperatorFixture for the whole collection and does not run its classes in parallel.
    /// </summary>
    [CollectionDefinition("Operator")]
    public class OperatorCollection : ICollectionFixture<OperatorFixture> { }
}
