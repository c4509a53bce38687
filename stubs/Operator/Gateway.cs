// 替身（stand-in）：运营商的 CMPP 3.0 短信网关，连同卡后面的设备：设备把收到的命令原样回复。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Operator
{
    public class Gateway
    {
        // 设备回复之前的等待：先发状态报告，再等同样久发回复
        const int DeviceDelay = 300;

        OperatorData Data { get; set; }
        TcpListener Listener { get; set; }
        List<Link> Links { get; set; }
        Timer IdleTimer { get; set; }
        int MsgId;

        static Gateway()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public Gateway(OperatorData data)
        {
            Data = data;
            Links = new List<Link>();
        }

        public void Start()
        {
            Listener = new TcpListener(IPAddress.Loopback, Data.GatewayPort);
            Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Listener.Start();
            IdleTimer = new Timer(CheckIdle, null, 1000, 1000);
            new Thread(Run) { IsBackground = true }.Start();
        }

        // 停止监听，并断开所有链路
        public void Stop()
        {
            IdleTimer.Dispose();
            Listener.Stop();
            lock (Links) Links.ForEach(l => l.Socket.Close());
        }

        void Run()
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = Listener.AcceptSocket();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                var link = new Link { Gateway = this, Socket = socket, LastReceive = DateTime.Now };
                lock (Links) Links.Add(link);
                new Thread(link.Run) { IsBackground = true }.Start();
            }
        }

        void CheckIdle(object state)
        {
            lock (Links)
            {
                // Unanswered ACTIVE_TESTs never drop the link in this stub. Resetting LastReceive
                // only makes the test repeat every IdleSeconds, whereas a CMPP gateway closes the
                // link after several tests go unanswered.
                foreach (var link in Links.Where(l => l.Login && (DateTime.Now - l.LastReceive).TotalSeconds >= Data.IdleSeconds))
                {
                    Console.WriteLine("gateway: link idle, ACTIVE_TEST");
                    link.LastReceive = DateTime.Now;
                    link.Send(0x00000008, link.NextSequence(), new byte[0]);
                }
            }
        }

        byte[] NewMsgId()
        {
            // In this stub, Msg_Id is four zero bytes followed by a counter starting at 1. It has
            // none of the time, gateway-code and sequence fields that a CMPP Msg_Id packs into its
            // 64 bits.
            return BigEndian(0).Concat(BigEndian((uint)Interlocked.Increment(ref MsgId))).ToArray();
        }

        static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static uint ReadUInt(byte[] buffer, int offset)
        {
            return (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
        }

        // 定长字段：GBK 文本，去掉补的零
        static string ReadText(byte[] buffer, int offset, int length)
        {
            return Encoding.GetEncoding("GBK").GetString(buffer, offset, length).TrimEnd('\0');
        }

        static byte[] Text(string value, int length)
        {
            var bytes = new byte[length];
            Encoding.GetEncoding("GBK").GetBytes(value).CopyTo(bytes, 0);
            return bytes;
        }

        class Link
        {
            public Gateway Gateway;
            public Socket Socket;
            public bool Login;
            public DateTime LastReceive;
            uint Sequence;

            public uint NextSequence()
            {
                return Interlocked.Increment(ref Sequence);
            }

            public void Send(uint commandId, uint sequenceId, byte[] body)
            {
                var frame = BigEndian((uint)(12 + body.Length)).Concat(BigEndian(commandId)).Concat(BigEndian(sequenceId)).Concat(body).ToArray();
                try
                {
                    lock (this) Socket.Send(frame);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    Console.WriteLine("gateway: send failed, {0}", ex.Message);
                }
            }

            bool ReadExactly(byte[] buffer, int offset, int count)
            {
                while (count > 0)
                {
                    int n;
                    try
                    {
                        n = Socket.Receive(buffer, offset, count, SocketFlags.None);
                    }
                    catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                    {
                        return false;
                    }
                    if (n == 0) return false;
                    offset += n;
                    count -= n;
                }
                return true;
            }

            // 按 Total_Length 切帧
            public void Run()
            {
                var head = new byte[4];
                while (ReadExactly(head, 0, 4))
                {
                    var frame = new byte[ReadUInt(head, 0)];
                    head.CopyTo(frame, 0);
                    if (frame.Length < 12 || !ReadExactly(frame, 4, frame.Length - 4)) break;
                    LastReceive = DateTime.Now;
                    if (!Handle(ReadUInt(frame, 4), ReadUInt(frame, 8), frame)) break;
                }
                Socket.Close();
                lock (Gateway.Links) Gateway.Links.Remove(this);
                Console.WriteLine("gateway: link closed");
            }

            // 返回 false 时关闭链路
            bool Handle(uint commandId, uint sequenceId, byte[] frame)
            {
                switch (commandId)
                {
                    case 0x00000001:
                        return Connect(sequenceId, frame);
                    case 0x00000008:
                        Send(0x80000008, sequenceId, new byte[1]);
                        return true;
                    case 0x80000008:
                        Console.WriteLine("gateway: ACTIVE_TEST_RESP {0}", sequenceId);
                        return true;
                    case 0x80000005:
                        Console.WriteLine("gateway: DELIVER_RESP {0}, result {1}", sequenceId, ReadUInt(frame, 20));
                        return true;
                    case 0x00000004:
                        if (!Login) return false;
                        Submit(sequenceId, frame);
                        return true;
                }
                // CMPP_TERMINATE (0x00000002) also ends up here. This stub only logs it and keeps
                // the link open, whereas a CMPP gateway answers it with CMPP_TERMINATE_RESP.
                Console.WriteLine("gateway: command {0:X8} not handled", commandId);
                return true;
            }

            // CMPP_CONNECT：Source_Addr(6) AuthenticatorSource(16) Version(1) Timestamp(4)
            bool Connect(uint sequenceId, byte[] frame)
            {
                var sourceAddr = ReadText(frame, 12, 6);
                var authenticator = frame.Skip(18).Take(16).ToArray();
                var timestamp = ReadUInt(frame, 35);
                var expected = MD5.HashData(Encoding.ASCII.GetBytes(Gateway.Data.SpCode + new string('\0', 9) + Gateway.Data.Secret + timestamp));
                Login = sourceAddr == Gateway.Data.SpCode && authenticator.SequenceEqual(expected);
                // A wrong Source_Addr also gets status 3 in this stub, whereas CMPP reserves
                // status 2 for an illegal source address.
                uint status = Login ? 0u : 3u;
                var ismg = MD5.HashData(BigEndian(status).Concat(authenticator).Concat(Encoding.ASCII.GetBytes(Gateway.Data.Secret)).ToArray());
                Send(0x80000001, sequenceId, BigEndian(status).Concat(ismg).Concat(new byte[] { 0x30 }).ToArray());
                Console.WriteLine("gateway: CONNECT from {0}, status {1}", sourceAddr, status);
                return Login;
            }

            // CMPP_SUBMIT，偏移见 CMPP 3.0：目的号码在 129，之后是号码类型、长度和内容
            void Submit(uint sequenceId, byte[] frame)
            {
                var body = frame.Skip(12).ToArray();
                var registeredDelivery = body[10];
                var format = body[58];
                var srcId = ReadText(body, 107, 21);
                var users = body[128];
                // Only the first Dest_terminal_Id is read, so a submit to several numbers reaches
                // just that one card, whereas a CMPP gateway delivers to each destination.
                var number = ReadText(body, 129, 32);
                var lengthAt = 129 + 32 * users + 1;
                var content = format == 8
                    ? Encoding.BigEndianUnicode.GetString(body, lengthAt + 1, body[lengthAt])
                    : Encoding.GetEncoding("GBK").GetString(body, lengthAt + 1, body[lengthAt]);
                var card = Gateway.Data.Find(number);
                var msgId = Gateway.NewMsgId();
                Send(0x80000004, sequenceId, msgId.Concat(BigEndian(card == null ? 13u : 0u)).ToArray());
                Console.WriteLine("gateway: SUBMIT to {0}: {1}", number, content);
                if (card == null) return;

                var submitTime = DateTime.Now.ToString("yyMMddHHmm");
                new Thread(() =>
                {
                    if (registeredDelivery == 1)
                    {
                        Thread.Sleep(DeviceDelay);
                        var report = msgId.Concat(Text(card.Sms ? "DELIVRD" : "MK:0004", 7)).Concat(Text(submitTime, 10))
                            .Concat(Text(DateTime.Now.ToString("yyMMddHHmm"), 10)).Concat(Text(number, 32)).Concat(BigEndian(sequenceId)).ToArray();
                        Deliver(card.Msisdn, srcId, 1, 0, 0, report);
                    }
                    if (!card.Sms) return;
                    // 设备原样回复，UCS-2；超过 70 字的分条，每条 67 字，带 05 00 03 头
                    Thread.Sleep(DeviceDelay);
                    if (content.Length <= 70)
                    {
                        Deliver(card.Msisdn, srcId, 0, 0, 8, Encoding.BigEndianUnicode.GetBytes(content));
                        return;
                    }
                    var total = (content.Length + 66) / 67;
                    var reference = (byte)sequenceId;
                    for (int i = 0; i < total; i++)
                    {
                        var part = content.Substring(i * 67, Math.Min(67, content.Length - i * 67));
                        var udh = new byte[] { 0x05, 0x00, 0x03, reference, (byte)total, (byte)(i + 1) };
                        Deliver(card.Msisdn, srcId, 0, 1, 8, udh.Concat(Encoding.BigEndianUnicode.GetBytes(part)).ToArray());
                    }
                }) { IsBackground = true }.Start();
            }

            // CMPP_DELIVER：Msg_Id(8) Dest_Id(21) Service_Id(10) TP_pid TP_udhi Msg_Fmt Src_terminal_Id(32) Src_terminal_type Registered_Delivery Msg_Length Msg_Content LinkID(20)
            void Deliver(string from, string to, byte registeredDelivery, byte udhi, byte format, byte[] content)
            {
                var body = Gateway.NewMsgId().Concat(Text(to, 21)).Concat(new byte[10]).Concat(new byte[] { 0, udhi, format })
                    .Concat(Text(from, 32)).Concat(new byte[] { 0, registeredDelivery, (byte)content.Length }).Concat(content).Concat(new byte[20]).ToArray();
                Send(0x00000005, NextSequence(), body);
                Console.WriteLine("gateway: DELIVER from {0}, report {1}, udhi {2}", from, registeredDelivery, udhi);
            }
        }
    }
}
