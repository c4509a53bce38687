/*
 * Keeps a CMPP connection to an SMS gateway: it logs in, answers the gateway's link checks,
 * terminate and deliver requests, and submits single-part messages. Incoming deliveries, both
 * phone replies and delivery status reports, are stored per sender number in the Message
 * container, where SmsServer reads them. SendMessage clears that number's entry once its submit is
 * sent, so only later arrivals are seen. KeepTcpClient is given CreateClient as the factory for
 * its authenticated links.
 */
using Raldatro.CardManager.RemoteService.NorraTro.Sms.Data;
using Raldatro.CardManager.RemoteService.NorraTro.Library;
using Raldatro.Framework.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Raldatro.Framework.Network.LongOpenNet;
using Raldatro.Framework.Network.LongOpenNet.Receivers;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    // CMPP 协议，收发短信的中间件
    public class MessageServer
    {
        // 序列号生成器
        SequenceGenerator Generator { get; set; }

        // 消息 id 生成器
        SequenceGenerator MessageIdGenerator { get; set; }

        // 客户端接口
        IOpenClient Client { get; set; }

        // 网关帐号
        string GatewayAccount { get; set; }

        // 登录名
        string GatewayKey { get; set; }

        // 企业代码
        string GatewayCode { get; set; }

        // 网关接入号
        string GatewayNumber { get; set; }

        /// <summary>
        /// Public so that SmsServer can read stored replies and reports; assigning another
        /// container sends all later writes there.
        /// </summary>
        public IMessageContent Message { get; set; }

        public MessageServer(string account, string key, string code, string number)
        {
            GatewayAccount = account;
            GatewayKey = key;
            GatewayCode = code;
            GatewayNumber = number;

            // Generator is passed to Serializer for login and submit messages, while
            // MessageIdGenerator feeds only the submit MsgId.
            Generator = new SequenceGenerator();
            MessageIdGenerator = new SequenceGenerator();
            Message = new MessageContent();

            Client = new KeepTcpClient(CreateClient, 3);
        }

        // 创建客户端
        private IOpenClient CreateClient()
        {
            // Each new client builds its CONNECT message with GetLoginMessage, judges the reply
            // with DealLoginMessage, and hands received frames to Client_ReceiveCompleted.
            AuthenticationTcpClient client = new AuthenticationTcpClient(new Raldatro.Framework.Network.LongOpenNet.Data.StreamPool(), new SocketAsyncEventArgsPool(8192, 1), GetLoginMessage, DealLoginMessage);
            client.ReceiveCompleted += new ReceiveCallback(Client_ReceiveCompleted);
            client.LogoutCallback += new Callback(Client_LogoutCallback);

            // CMPP frames begin with a four-byte big-endian total length, which is what this
            // receiver is set up with.
            client.Receiver = new SpliceStructReceiver(4) { Endia = Endian.Big };

            return client;
        }

        // 获得登录消息头数据
        private byte[] GetLoginMessage()
        {
            CmppConnect body = new CmppConnect();
            body.SourceAddr = GatewayCode;
            // The timestamp is computed once and used both in the message and in the hash, so the
            // gateway can recompute the same digest.
            body.TimeStamp = Extends.ToTimeStamp(DateTime.Now);
            // Encoding.ASCII.GetString of nine zero bytes yields nine NUL characters, so the MD5
            // input is SourceAddr, nine NULs, the key and the timestamp, in that order.
            body.AuthenticatorSource = Extends.Md5(body.SourceAddr + Encoding.ASCII.GetString(new byte[9])/*“sourceAddr”+ 9 字节的“0”*/ + GatewayKey + body.TimeStamp);
            byte[] connect = Serializer.Serialize(body, Generator);
            LoggerHelper.GetLogger().Debug("发送 CMMP_CONNECT 消息");
            return connect;
        }

        // 处理登录响应消息
        private bool DealLoginMessage(byte[] buffer)
        {
            LoggerHelper.GetLogger().Debug("处理登录回复消息");
            CmppConnectResponse response = new CmppConnectResponse();
            // Returns whether the status is 0; a nonzero status is logged, and the refused login
            // closes the link.
            Serializer.Deserialize(buffer, response);
            if (response.Status != 0) LoggerHelper.GetLogger().Error(response.GetStatusMessage());
            return response.Status == 0;
        }

        private void Client_LogoutCallback(IConnection connection)
        {
            LoggerHelper.GetLogger().Debug("退出连接");
        }

        // 连接
        public void Connect(string ip, int port)
        {
            // IPAddress.Parse throws FormatException for a malformed ip before any connection
            // attempt.
            Client.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            LoggerHelper.GetLogger().Debug("已连接");
        }

        private void Client_ReceiveCompleted(IConnection connection, Stream stream)
        {
            // The whole frame is copied into one buffer and logged as hex to response.log, and its
            // header's CommandId picks the handler.
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            Extends.WriteHexFile(buffer, "response.log");
            MessageHeader header = Serializer.DeserializeHeader(buffer);
            // Gateway requests (deliver, active test, terminate) get a reply that carries the
            // request's SequenceId so the gateway can pair them; responses are only logged, except
            // submit responses, whose result is checked.
            switch (header.CommandId)
            {
                case 0x00000005:  // 处理短信下发
                    LoggerHelper.GetLogger().Debug("处理短信下发");
                    DealDeliver(buffer, header);
                    break;
                case 0x00000008:  // 处理链接检测
                    LoggerHelper.GetLogger().Debug("处理链接检测");
                    DealActiveTest(buffer, header);
                    break;
                case 0x00000002:  // 处理终止连接
                    LoggerHelper.GetLogger().Debug("处理终止连接");
                    Client.Send(Serializer.Serialize(new CmppTerminateResponse(), header.SequenceId));
                    break;

                // RESPONSE

                case 0x80000001: // 请求连接应答
                    LoggerHelper.GetLogger().Debug("处理请求连接应答");
                    break;
                case 0x80000002: // 终止连接应答
                    LoggerHelper.GetLogger().Debug("处理终止连接应答");
                    break;

                case 0x80000004:
                    LoggerHelper.GetLogger().Debug("处理提交短信应答");
                    DealSubmitResponse(buffer, header);
                    break;
                case 0x80000005:
                    LoggerHelper.GetLogger().Debug("处理下发短信应答");
                    break;
                case 0x80000006:
                    LoggerHelper.GetLogger().Debug("处理发送短信状态查询应答");
                    break;
                case 0x80000008:
                    LoggerHelper.GetLogger().Debug("处理链接检测应答");
                    break;

                default:
                    // Any other command id throws out of the receive callback; Convert.ToString
                    // with base 16 prints it as lowercase hex with no prefix, e.g. 0x80000007 as
                    // 80000007.
                    throw new NotSupportedException(string.Format("不支持处理服务器返回头的 {0} 响应类型", Convert.ToString(header.CommandId, 16)));
            }
        }

        //提交短信的响应
        private void DealSubmitResponse(byte[] buffer, MessageHeader header)
        {
            CmppSubmitResponse response = new CmppSubmitResponse();
            Serializer.Deserialize(buffer, response);
            // Zero only means the gateway accepted the submit; nothing is written to Message
            // either way, and delivery is learned from the later status report.
            if (response.Result == 0)
            {
                LoggerHelper.GetLogger().Debug("CmppSubmit 成功");
            }
            else
            {
                // Codes in this table, e.g. 173, are logged by name; any other nonzero result is
                // logged as its number.
                Dictionary<uint, string> table = new Dictionary<uint, string>();
                table.Add(1, "消息结构错误");
                table.Add(2, "命令字错误");
                table.Add(3, "消息序号重复");
                table.Add(4, "消息长度错误");
                table.Add(5, "资费代码错误");
                table.Add(6, "超过最大信息长");
                table.Add(7, "业务代码错误");
                table.Add(8, "流量控制错误");
                table.Add(9, "本网关不负责服务此计费号码");
                table.Add(10, "SrcId 错误");
                table.Add(11, "MsgSrc 错误");
                table.Add(12, "FeeTerminalId 错误");
                table.Add(13, "DestTerminalId 错误");
                table.Add(169, "路由失效");
                table.Add(173, "目标号码没有开通短信功能");

                if(table.ContainsKey(response.Result))
                {
                    LoggerHelper.GetLogger().Error(table[response.Result]);
                }
                else
                {
                    LoggerHelper.GetLogger().ErrorFormat("提交短信错误 {0}", response.Result);
                }
            }
        }

        // 处理链接检测
        private void DealActiveTest(byte[] buffer, MessageHeader header)
        {
            CmppActiveTestResponse response = new CmppActiveTestResponse();
            // Answered at once with the request's SequenceId so the gateway can match the reply to
            // its check.
            Client.Send(Serializer.Serialize(response, header.SequenceId));
            LoggerHelper.GetLogger().DebugFormat("发送 CMMP_ACTIVE_TEST_RESP 消息 {0}", header.SequenceId);
        }

        private void DealDeliver(byte[] buffer, MessageHeader header)
        {
            CmppDeliver body = new CmppDeliver();
            // RegisteredDelivery 1 marks a status report for an earlier submit, which SendMessage
            // asks for; other values carry text sent from the phone.
            Serializer.Deserialize(buffer, body);

            // 处理短信内容 
            if (body.RegisteredDelivery == 1)
            {
                CmppDeliverState status = Serializer.DeserializeBody<CmppDeliverState>(body.MsgContent);
                LoggerHelper.GetLogger().DebugFormat("短信状态:{0}", status.Stat);
                // Stat codes other than DELIVRD and MK:0004 map to Other, and the raw Stat is
                // stored as content so that SmsServer can show it.
                MessageState state = MessageState.Other;
                switch (status.Stat)
                {
                    case "DELIVRD":
                        state = MessageState.SendOk;
                        break;
                    case "MK:0004":
                        state = MessageState.NoMessageService;
                        break;
                }
                // Stored under SrcTerminalId, the key SmsServer.GetMessage looks up, replacing any
                // earlier entry for that number.
                Message.SetState(body.SrcTerminalId, state, status.Stat);
            }
            else
            {
                if (body.TpUdhi == 0)                                                               // 不含消息头的普通短信
                {
                    string content = Extends.BytesToString(body.MsgContent, body.MsgFormat);                 // 自己转换字符串
                    LoggerHelper.GetLogger().DebugFormat("成功收到短信内容:{0}", content);
                    Message.Set(body.SrcTerminalId, content);
                }
                else                                                                                // 长短信内容
                {
                    try
                    {
                        // The constructor caches this part, and GetContent succeeds only once
                        // every part for the sender is present, so earlier parts put nothing in
                        // Message.
                        LongMessage lmsg = new LongMessage(body.SrcTerminalId, body.MsgContent);
                        string content;
                        if (lmsg.GetContent(body.SrcTerminalId, out content))
                        {
                            LoggerHelper.GetLogger().DebugFormat("成功收到短信内容:{0}", content);
                            Message.Set(body.SrcTerminalId, content);
                        }
                    }
                    catch (Exception ex)
                    {
                        // When the header cannot be parsed, the whole content, header bytes
                        // included, is decoded with MsgFormat instead.
                        Logger.Warn(ex.Message, ex);
                        // 无法解析长短信内容时，采用直接转换
                        string content = Extends.BytesToString(body.MsgContent, body.MsgFormat);                 // 自己转换字符串
                        LoggerHelper.GetLogger().DebugFormat("成功收到短信内容:{0}", content);
                        Message.Set(body.SrcTerminalId, content);
                    }
                }
            }

            // Each deliver that gets here is acknowledged with result 0, its own MsgId and the
            // request's SequenceId, including long-message parts that are not yet complete.
            CmppDeliverResponse response = new CmppDeliverResponse();  // 生成回应消息
            response.MsgId = body.MsgId;
            response.Result = 0x00000000;
            Client.Send(Serializer.Serialize(response, header.SequenceId));
            LoggerHelper.GetLogger().DebugFormat("发送 CMMP_DELIVER_RESP 消息 {0}", header.SequenceId);
        }

        // 发送短信
        // 非 ASCII 内容必须是 Unicode 格式的，否则短信中心会自动再次转换格式，导致乱码
        public void SendMessage(string number, string content)
        {
            CmppSubmit body = new CmppSubmit();

            List<byte[]> msgId = new List<byte[]>();
            msgId.Add(new byte[4]);
            // MsgId is four zero bytes followed by the counter's bytes reversed; on a
            // little-endian machine that reversal puts them in big-endian order.
            msgId.Add(Extends.Reverse(BitConverter.GetBytes(MessageIdGenerator.Next())));
            body.MsgId = Extends.Combine(msgId);        // 消息标识

            body.PkTotal = 1;       // 相同 MsgId 的消息总条数，从 1 开始
            body.PkNumber = 1;      // 相同 MsgId 的消息序号，从 1 开始
            body.RegisteredDelivery = 1;    // 是否要求返回状态确认报告:0:不需要 1:需要 2:产生 SMC 话单
            body.MsgLevel = 0;              // 信息级别
            body.ServiceId = GatewayAccount;          // 业务标识
            body.FeeUserType = 0;       // 计费用户类型字段 0：对目的终端 MSISDN 计费； 1：对源终端 MSISDN 计费； 2：对 SP 计费;3：表示本字段无效，对谁计费参见 Fee_terminal_Id 字段。
            body.FeeTerminalId = "";    // 被计费用户的号码（如本字节不填，则表示本字段无效，对谁计费参见 FeeUserType 字段，本字段与 FeeUserType 字段互斥）
            body.FeeTerminalType = 0;       // 被计费用户的号码类型，0：真实号码；1：伪码
            body.TpPid = 0;                 // GSM 协议类型
            body.TpUdhi = 0;                // GSM 协议类型,指示协议头中是否带有长短信的信息，0 代表不含消息头，1 代表包含消息头
            // 含非 ASCII 字符的内容按 UCS-2 发送；纯 ASCII 在 GB 里字节不变，仍按 GB
            body.MsgFormat = (content ?? "").Any(c => c > 0x7F) ? (byte)Format.UCS2 : (byte)0; // 信息格式,0:GB 1:ASCII 2:IA5 3:B_Binary;4:ISO8859-1;8:ISO/IEC10646
            body.MsgSrc = GatewayCode;          // 信息内容来源(SP_Id)
            body.FeeType = "01";            // 资费类别: 01:对“计费用户号码”免费 02:对“计费用户号码”按条计信息费 03:对“计费用户号码”按包月收取信息费
            body.FeeCode = "000000";        // 资费代码(以分为单位)
            body.ValidTime = "";            // 存活有效期,格式遵循 SMPP3.3 协议
            body.AtTime = "";               // 定时发送时间,格式遵循 SMPP3.3 协议
            body.SrcId = GatewayNumber;               // 源号码:SP 的服务代码或前缀为服务代码的长号码,网关将该号码完整的填到 SMPP 协议 Submit_SM 消息相应的 source_addr 字段,该号码最终在用户手机上显示为短消息的主叫号码
            body.DestUsrTl = 1;             // 接收短信的用户数量（发给一个用户时，总长度 155 字节；发给多个用户时，总长度 140 字节；与 DestTerminalID 字段对应）
            body.DestTerminalId = number;   // 接收该短消息的手机号，最多 100 个（与 DestUsrTl 对应） 
            body.DestTerminalType = 0;      // 接收短消息的号码类型，0：真实号码；1：伪码
            body.MsgContent = Extends.StringToBytes(content, body.MsgFormat);         // 自己转换字符串
            // The count is cast to byte, so MsgLength matches MsgContent only when the content
            // encodes to at most 255 bytes.
            body.MsgLength = (byte)body.MsgContent.Length;
            body.LinkId = "01234567890123456789";

            byte[] buffer = Serializer.Serialize(body, Generator);

            Client.Send(buffer);                // 发送消息
            Extends.WriteHexFile(buffer, "Cmpp_Submit.log");
            LoggerHelper.GetLogger().Debug("发送 Cmpp_Submit 消息");

            // Clears any earlier reply or report for number, so a later QuerySms sees only what
            // the gateway delivers after this submit.
            Message.Remove(number);
        }
    }
}
