/*
 * Serves SIM card lookups and SMS traffic for one carrier, combining RemoteCall's HTTP queries
 * with a CMPP gateway reached through a static SmsServer. GetCard asks for the status first and
 * fetches card and GPRS details only when the number exists, then fills a CardData from the three
 * replies. The SMS methods push this instance's gateway settings into the shared SmsServer before
 * each call, so instances with different settings make it rebuild its connection.
 */
using Raldatro.Framework.Data;
using Raldatro.Framework.Http.Web;
using System;
using System.Collections.Generic;
using Raldatro.CardManager.RemoteService.NorraTro.Data;
using Raldatro.CardManager.RemoteService.Data;

namespace Raldatro.CardManager.RemoteService.NorraTro
{
    //通过代理服务器连接移动运营商
    public class Service : IService
    {
        // 状态
        static Dictionary<string, string> StateSet { get; set; }

        /// <summary>
        /// Static, so every Service shares one gateway connection, and SetServer on it decides
        /// whether that connection is rebuilt.
        /// </summary>
        static SmsServer Server = new SmsServer();

        static Service()
        {
            StateSet = new Dictionary<string, string>();
            StateSet.Add("00", "正常");
            StateSet.Add("01", "单向停机");
            StateSet.Add("02", "停机");
            StateSet.Add("03", "预销号");
            StateSet.Add("04", "销号");
            StateSet.Add("05", "过户");
            StateSet.Add("06", "休眠");
            StateSet.Add("07", "待激");
            StateSet.Add("99", "号码不存在");
        }

        // 远程调用对象
        RemoteCall Remote { get; set; }

        // 网关地址
        string GatewayIP { get; set; }

        // 网关端口
        int GatewayPort { get; set; }

        // 网关帐号
        public string GatewayAccount { get; set; }

        // 登录名
        public string GatewayKey { get; set; }

        // 企业代码
        public string GatewayCode { get; set; }

        // 网关接入号
        public string GatewayNumber { get; set; }

        public Service(string appId, string password, string server,string gatewayIP, int gatewayPort, string gatewayAccount, string gatewayKey, string gatewayCode, string gatewayNumber)
        {
            this.Remote = new RemoteCall(appId, password, server);

            GatewayIP = gatewayIP;
            GatewayPort = gatewayPort;
            GatewayAccount = gatewayAccount;
            GatewayKey = gatewayKey;
            GatewayCode = gatewayCode;
            GatewayNumber = gatewayNumber;
        }

        // 提供号码，获取基础信息
        public bool GetCard(string sim, ref CardData card)
        {
            // A null card is created for sim; a card passed in must already carry the same SimId,
            // or ArgumentException is thrown before any remote call.
            if (card == null)
            {
                card = new CardData();
                card.SimId = sim;
            }
            else if (card.SimId != sim)
            {
                throw new ArgumentException();
            }

            
            StatusResult status = Remote.GetStatus(sim);
            // CheckStatus throws unless the reply status is "0", so result[0] is read only from
            // replies the server accepted.
            CheckStatus(status);

            // 查询用户实时状态，如果 status == 99 则说明号码不存在
            // 提示参数错误，可能是 sim 号码不正确，请检查。
            if (status.result[0].STATUS == "99") return false;
            else
            {
                CardInfoResult card_info = Remote.GetCardInfo(sim);
                CheckStatus(card_info);


                RealTimeInfoResult realtime_info = Remote.GetRealTimeInfo(sim);
                CheckStatus(realtime_info);


                // 更改卡片信息
                card.IccId = card_info.result[0].ICCID;
                // Each field reads result[0] of its reply: RunState is false for codes 01 and 02,
                // Activating is false only for 07, and a code missing from StateSet gives an empty
                // State.
                card.RunState = !(status.result[0].STATUS == "01" || status.result[0].STATUS == "02"); // 如果单项停机，则卡停机。
                card.Activating = status.result[0].STATUS != "07";
                card.State = StateSet.ContainsKey(status.result[0].STATUS) ? StateSet[status.result[0].STATUS] : "";
                // Balance is set to 0 and Traffic reset before summing, so values from an earlier
                // call on the same card do not carry over.
                card.Balance = 0;
                card.Traffic = 0;

                foreach (RealTimeInfoResult.gprsItem gprs in realtime_info.result[0].gprs)
                {
                    // Each item's left value is divided by 1024 and summed, e.g. "2048" and "512"
                    // give 2 + 0.5 = 2.5; decimal.Parse follows the current culture and throws on
                    // text it cannot read.
                    card.Traffic += decimal.Parse(gprs.left) / 1024;
                }
                return true;
            }
        }

        //  检查返回状态
        private static void CheckStatus(Result status)
        {
            // Used for all three replies through their common Result type; the server's message
            // becomes the exception text.
            if (status.status != "0")
            {
                throw new RemoteCallException(status.message);
            }
        }

        // 检查连接是否正常
        public bool Hello()
        {
            return true;
        }

        // 是否支持短信接入
        public bool IsSupportSms()
        {
            return true;
        }

        // 发送短信
        public bool SendSms(string sim, string command)
        {
            // SmsServer compares these values with the last ones and drops its connection only
            // when one of them differs.
            Server.SetServer(GatewayIP, GatewayPort, GatewayAccount, GatewayKey, GatewayCode, GatewayNumber);
            Server.SendMessage(sim, command);
            return true;
        }

        // 接收短信
        public QueryResult QuerySms(string sim, DateTime start, string command)
        {
            Server.SetServer(GatewayIP, GatewayPort, GatewayAccount, GatewayKey, GatewayCode, GatewayNumber);
            // Returns the latest reply or status report cached for sim within the past minute, or
            // null when there is none.
            return Server.GetMessage(sim);
        }
    }
}
