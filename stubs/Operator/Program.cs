// 替身（stand-in）：运营商服务器。按 operator.json（或第一个参数给的文件）在本机开 v2 网页接口和 CMPP 网关。
using System;
using System.IO;
using System.Threading;

namespace Operator
{
    class Program
    {
        static void Main(string[] args)
        {
            var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "operator.json");
            var data = OperatorData.Load(path);
            new WebServer(data).Start();
            new Gateway(data).Start();
            Console.WriteLine("operator: web http://127.0.0.1:{0}/v2/, CMPP gateway 127.0.0.1:{1}", data.WebPort, data.GatewayPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
