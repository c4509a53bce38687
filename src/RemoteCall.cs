/*
 * Calls a carrier's HTTP v2 query API for one SIM number at a time and turns each JSON reply into
 * a typed result. Every request carries the app id, an ebid, a fresh transaction id and a SHA-256
 * token built from that same id, so each call creates its id before its token. The transaction
 * counter is static and shared by all instances. Each instance keeps its own credentials, server
 * address and Visitor.
 */
using Raldatro.Framework.Http.Web;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Text;
using Raldatro.Framework.Extensions;
using Raldatro.CardManager.RemoteService.NorraTro.Data;
using Raldatro.Framework.Data;

namespace Raldatro.CardManager.RemoteService.NorraTro
{
    public class RemoteCall
    {
        /// <summary>
        /// Static, so every RemoteCall instance draws its counter values from this one generator.
        /// </summary>
        static IdGenerator Generator { get; set; }

        static RemoteCall()
        {
            Generator = new IdGenerator(1, 99999999);
        }

        // 访问者
        Visitor Visitor { get; set; }

        // AppId
        string AppId { get; set; }

        // 连接密码
        string Password { get; set; }

        // 服务器地址
        string Server { get; set; }

        public RemoteCall(string appId, string password, string server)
        {
            this.Visitor = new Visitor();
            this.AppId = appId;
            this.Password = password;
            this.Server = server;
        }

        // 创建唯一请求 ID
        string CreateTransId()
        {
            // The id is AppId, then a 14-digit local timestamp, then the counter padded by D8, so
            // Next() returning 42 appends 00000042.
            return this.AppId + DateTime.Now.ToString("yyyyMMddHHmmss") + RemoteCall.Generator.Next().ToString("D8");
        }

        // 创建 Url
        string GetUrl(string path)
        {
            // The path may still hold a {0} placeholder, which this Format inserts as plain text,
            // leaving it for the caller's second Format.
            return string.Format("{0}/v2/{1}", Server, path);
        }

        // 创建token值
        string CreateToken(string transId)
        {
            // The hash input is the plain concatenation with no separator, and Encoding.ASCII
            // turns any non-ASCII character into '?' before hashing.
            byte[] source = Encoding.ASCII.GetBytes(AppId + Password + transId);
            var sha = new SHA256CryptoServiceProvider();
            byte[] hash = sha.ComputeHash(source);
            // BitConverter writes byte pairs such as AB-0F, so removing dashes and lowering gives
            // 64 lowercase hex digits.
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        // 创建参数
        string CreateParameter(string ebid, string sim)
        {
            // transid and token must come from the same CreateTransId result, because the token
            // hashes that exact id.
            string transId = CreateTransId();
            string token = CreateToken(transId);
            return String.Format("appid={0}&ebid={1}&transid={2}&token={3}&msisdn={4}", AppId, ebid, transId, token, sim);
        }

        //  查询用户实时状态
        public StatusResult GetStatus(string sim)
        {
            string ebid = "0001000000009";
            // GetUrl leaves {0} in the path, and this outer Format fills it with the query string
            // from CreateParameter.
            string url = string.Format(GetUrl("userstatusrealsingle?{0}"), CreateParameter(ebid, sim));

            using (VisitResult result = this.Visitor.GetContent(url))
            {
                string text = result.GetText();
                return JsonConvert.DeserializeObject<StatusResult>(text);
            }

        }

        // 查询集团付费模式账户余额
        public BalanceResult GetBalance(string sim)
        {
            string ebid = "0001000000035";
            string url = string.Format(GetUrl("balancerealsingle?{0}"), CreateParameter(ebid, sim));

            using (VisitResult result = this.Visitor.GetContent(url))
            {
                string text = result.GetText();
                return JsonConvert.DeserializeObject<BalanceResult>(text);
            }
        }

        // 查询物联网卡参数信息
        public CardInfoResult GetCardInfo(string sim)
        {
            string ebid = "0001000000010";
            string transId = CreateTransId();
            string token = CreateToken(transId);
            // Builds its query by hand instead of with CreateParameter: the SIM goes in card_info
            // rather than msisdn and type=0 is added, while the token still hashes this call's
            // transId.
            string url = string.Format(GetUrl("cardinfo?appid={0}&transid={1}&ebid={2}&token={3}&card_info={4}&type=0"), AppId, transId, ebid, token, sim);

            using (VisitResult result = this.Visitor.GetContent(url))
            {
                string text = result.GetText();
                return JsonConvert.DeserializeObject<CardInfoResult>(text);
            }
        }

        // 查询实时 GPRS 信息
        public RealTimeInfoResult GetRealTimeInfo(string sim)
        {
            string ebid = "0001000000083";
            string url = string.Format(GetUrl("gprsrealtimeinfo?{0}"), CreateParameter(ebid, sim));

            using (VisitResult result = this.Visitor.GetContent(url))
            {
                string text = result.GetText();
                return JsonConvert.DeserializeObject<RealTimeInfoResult>(text);
            }
        }
    }
}
