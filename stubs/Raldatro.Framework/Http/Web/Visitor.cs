// 替身（stand-in）：厂商框架的网页访问者，交给 HttpClient。
using System;
using System.Net.Http;

namespace Raldatro.Framework.Http.Web
{
    public class Visitor
    {
        static HttpClient Client = new HttpClient();

        /// <summary>
        /// 发出 GET 请求，返回应答。
        /// </summary>
        public VisitResult GetContent(String url)
        {
            return new VisitResult(Client.GetAsync(url).GetAwaiter().GetResult());
        }
    }

    public class VisitResult : IDisposable
    {
        public HttpResponseMessage Response { get; private set; }

        public VisitResult(HttpResponseMessage response)
        {
            Response = response;
        }

        public void Dispose()
        {
            Response.Dispose();
        }
    }
}
