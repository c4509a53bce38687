// 替身（stand-in）：运营商的 v2 网页接口，只答 RemoteCall 发出的四种查询。
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Operator
{
    public class WebServer
    {
        OperatorData Data { get; set; }
        HttpListener Listener { get; set; }

        public WebServer(OperatorData data)
        {
            Data = data;
        }

        public void Start()
        {
            Listener = new HttpListener();
            Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Data.WebPort));
            Listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        void Run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = Listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    return;
                }
                var request = context.Request;
                object answer = Answer(request.Url.AbsolutePath, request.QueryString);
                Console.WriteLine("web {0} -> {1}", request.Url.PathAndQuery, answer == null ? "404" : JsonConvert.SerializeObject(answer));
                context.Response.StatusCode = answer == null ? 404 : 200;
                if (answer != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        object Answer(string path, System.Collections.Specialized.NameValueCollection query)
        {
            string token = Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(Data.AppId + Data.Password + query["transid"]))).ToLower();
            if (query["appid"] != Data.AppId || query["token"] != token)
                return new { status = "12021", message = "appid 或 token 不正确" };

            Card card = Data.Find(path == "/v2/cardinfo" ? query["card_info"] : query["msisdn"]);
            if (card == null && path == "/v2/userstatusrealsingle")
                return new { status = "0", message = "正确", result = new[] { new { STATUS = "99" } } };
            if (card == null)
                return new { status = "12006", message = "号码不存在" };

            switch (path)
            {
                case "/v2/userstatusrealsingle":
                    return new { status = "0", message = "正确", result = new[] { new { STATUS = card.Status } } };
                case "/v2/balancerealsingle":
                    return new { status = "0", message = "正确", result = new[] { new { balance = card.Balance } } };
                case "/v2/cardinfo":
                    return new { status = "0", message = "正确", result = new[] { new { IMSI = card.Imsi, MSISDN = card.Msisdn, ICCID = card.Iccid } } };
                case "/v2/gprsrealtimeinfo":
                    var gprs = card.Gprs.Select(g => new { total = g.Total, prodid = g.Prodid, left = g.Left, prodname = g.Prodname, used = g.Used });
                    return new { status = "0", message = "正确", result = new[] { new { gprs = gprs } } };
            }
            return null;
        }
    }
}
