// 替身（stand-in）：运营商替身的设置和卡片数据，读自 operator.json。
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Operator
{
    public class OperatorData
    {
        // v2 网页接口的 appid 和密码
        public string AppId { get; set; }
        public string Password { get; set; }
        public int WebPort { get; set; }

        // 网关的企业代码（SP 代码）和共享密钥
        public string SpCode { get; set; }
        public string Secret { get; set; }
        public int GatewayPort { get; set; }

        // 链路空闲多少秒后网关发链路检测
        public int IdleSeconds { get; set; }

        public List<Card> Cards { get; set; }

        public static OperatorData Load(string path)
        {
            return JsonConvert.DeserializeObject<OperatorData>(File.ReadAllText(path));
        }

        public Card Find(string msisdn)
        {
            return Cards.Find(c => c.Msisdn == msisdn);
        }
    }

    public class Card
    {
        public string Msisdn { get; set; }
        public string Iccid { get; set; }
        public string Imsi { get; set; }
        // 状态代码 "00".."07"
        public string Status { get; set; }
        public string Balance { get; set; }
        // 是否开通短信
        public bool Sms { get; set; }
        public List<Gprs> Gprs { get; set; }
    }

    public class Gprs
    {
        public string Prodid { get; set; }
        public string Prodname { get; set; }
        public string Total { get; set; }
        public string Used { get; set; }
        public string Left { get; set; }
    }
}
