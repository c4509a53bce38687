/*
 * Holds the gateway settings and creates one MessageServer from them lazily, connecting it on
 * first use. SetServer drops that instance whenever any setting changes, so the next send or query
 * builds and connects a new one. GetMessage turns the cached entry for a number into a
 * QueryResult.
 */
using Raldatro.CardManager.RemoteService.NorraTro.Sms;
using Raldatro.Framework.Http.Web;
using Newtonsoft.Json;
using Raldatro.CardManager.RemoteService.NorraTro.Data;
using System.Security.Cryptography;
using Raldatro.Framework.Extensions;
using Raldatro.Framework.Data;

namespace Raldatro.CardManager.RemoteService.NorraTro
{
    class SmsServer
    {
        // 网关地址
        string GatewayIP { get; set; }

        // 网关端口
        int GatewayPort { get; set; }

        // 网关帐号
        string GatewayAccount { get; set; }

        // 登录名
        string GatewayKey { get; set; }

        // 企业代码
        string GatewayCode { get; set; }

        // 网关接入号
        string GatewayNumber { get; set; }

        MessageServer _Server;

        MessageServer Server
        {
            get
            {
                // GetMessage also goes through this getter, so even a query connects when no
                // instance exists yet.
                if (_Server == null)
                {
                    _Server = new MessageServer(GatewayAccount, GatewayKey, GatewayCode, GatewayNumber);
                    _Server.Connect(GatewayIP, GatewayPort);
                }
                return _Server;
            }
        }

        // 设置服务
        public void SetServer(string ip, int port, string account, string key, string code, string number)
        {
            // 任意属性值不相同则需要重新设置服务
            if (
                GatewayIP != ip ||
                GatewayPort != port ||
                GatewayAccount != account ||
                GatewayKey != key ||
                GatewayCode != code ||
                GatewayNumber != number
                )
            {
                GatewayIP = ip;
                GatewayPort = port;
                GatewayAccount = account;
                GatewayKey = key;
                GatewayCode = code;
                GatewayNumber = number;
                // Only the reference is cleared here; the next Server access connects again with
                // the new values.
                _Server = null;
            }
        }

        public void SendMessage(string number, string content)
        {
            Server.SendMessage(number, content);
        }

        public QueryResult GetMessage(string number)
        {
            Message message = Server.Message.Get(number);
            // Null when nothing arrived for number within the past minute or the entry has
            // expired.
            if (message == null) return null;

            QueryResult result = new QueryResult();
            if (message.State == MessageState.Ok)
            {
                result.Content = message.Content;
            }
            else
            {
                // Any state other than Ok is a status report: SendOk and NoMessageService get
                // fixed texts, and anything else carries the raw status from Message.Content.
                result.IsStateReport = true;
                if (message.State == MessageState.SendOk)
                {
                    result.Content = "发送成功";
                }
                else if (message.State == MessageState.NoMessageService)
                {
                    result.Content = "无短信服务";
                }
                else
                {
                    result.Content = string.Format("其它问题:{0}", message.Content);
                }
            }
            return result;
        }
    }
}
