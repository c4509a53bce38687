/*
 * Checks the CMPP layer: Serializer round trips with variable-length fields, header length checks,
 * LongMessage joining of split parts, MessageServer against a gateway scripted on a raw socket,
 * and the Extends text conversions. Every frame starts with the 12-byte CMPP header of
 * Total_Length, Command_Id and Sequence_Id, each a 4-byte big-endian number. ReadFrame and the
 * hand-built login reply rely on that layout.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Raldatro.CardManager.RemoteService.NorraTro.Sms;
using Raldatro.CardManager.RemoteService.NorraTro.Sms.Data;
using Xunit;

namespace Raldatro.CardManager.RemoteService.NorraTro.Tests
{
    public class SmsRulesTests
    {
        [Fact]
        public void SubmitRoundTripsWithVariableFields()
        {
            var submit = new CmppSubmit
            {
                MsgId = new byte[8], ServiceId = "svc", FeeTerminalId = "", MsgSrc = "901234", FeeType = "01", FeeCode = "000000",
                ValidTime = "", AtTime = "", SrcId = "1064899", LinkId = "", DestUsrTl = 2, DestTerminalId = "13800000001",
                MsgContent = Extends.StringToBytes("查询 ip", 0)
            };
            // MsgLength is set here to the content's byte count. Format 0 turns "查询 ip" into 7
            // bytes: two for each Chinese character and one for each other character.
            submit.MsgLength = (byte)submit.MsgContent.Length;

            // 7u is the Sequence_Id written into the header, and it is read back below.
            var buffer = Serializer.Serialize(submit, 7u);

            // 12 头 + 固定 151 + 2 个接收号码各 32 + 内容
            Assert.Equal(12 + 151 + 64 + submit.MsgLength, buffer.Length);
            var read = new CmppSubmit();
            var header = Serializer.Deserialize(buffer, read);
            Assert.Equal((uint)buffer.Length, header.TotalLength);
            // 0x00000004 is the CMPP_SUBMIT command id.
            Assert.Equal(0x00000004u, header.CommandId);
            Assert.Equal(7u, header.SequenceId);
            Assert.Equal("13800000001", read.DestTerminalId);
            // The content is decoded with the MsgFormat read from the frame, so the format field
            // must survive the round trip too.
            Assert.Equal("查询 ip", Extends.BytesToString(read.MsgContent, read.MsgFormat));
            Assert.Equal("1064899", read.SrcId);
        }

        [Fact]
        public void HeaderMustMatchItsTotalLength()
        {
            var buffer = Serializer.Serialize(new CmppActiveTestResponse(), 1u);
            // 13 is the 12-byte header plus the response's one-byte body.
            Assert.Equal(13u, Serializer.DeserializeHeader(buffer).TotalLength);
            // A zeroed 14-byte buffer declares a Total_Length of 0, which does not match its
            // length; an 8-byte buffer cannot even hold a header.
            Assert.Throws<ArgumentOutOfRangeException>(() => Serializer.DeserializeHeader(new byte[buffer.Length + 1]));
            Assert.Throws<ArgumentOutOfRangeException>(() => Serializer.DeserializeHeader(new byte[8]));
        }

        [Fact]
        public void LongMessageJoinsPartsInIndexOrder()
        {
            // LongMessage keeps parts by number across instances, so a fresh number keeps this
            // test apart from the others.
            var number = "long-" + Guid.NewGuid();
            string content;
            new LongMessage(number, Part(2, "世界"));
            // The same part 2 sent twice still counts as one part, so the message is not complete.
            Assert.False(new LongMessage(number, Part(2, "世界")).GetContent(number, out content));
            Assert.True(new LongMessage(number, Part(1, "你好")).GetContent(number, out content));
            // Part 2 arrived first, yet the text is joined in index order.
            Assert.Equal("你好世界", content);

            var wrongFirst = Part(1, "x");
            // Byte 0 is the header length, 5; any other value is refused.
            wrongFirst[0] = 0x04;
            Assert.Throws<FormatException>(() => new LongMessage(number, wrongFirst));
            var wrongThird = Part(1, "x");
            // Byte 2 is the element length, 3; a value of 4 is refused as well.
            wrongThird[2] = 0x04;
            Assert.Throws<FormatException>(() => new LongMessage(number, wrongThird));
        }

        static byte[] Part(byte index, string text)
        {
            var body = Encoding.BigEndianUnicode.GetBytes(text);
            var buffer = new byte[6 + body.Length];
            // These bytes form a concatenation header: length 5, element id 0, element length 3, a
            // reference byte, 2 parts in all, then this part's index. The text follows in
            // big-endian UTF-16.
            new byte[] { 0x05, 0x00, 0x03, 0x2A, 0x02, index }.CopyTo(buffer, 0);
            body.CopyTo(buffer, 6);
            return buffer;
        }

        // 测试里的网关一端：按 Total_Length 读一整帧
        static byte[] ReadFrame(Socket peer)
        {
            var frame = new byte[4];
            // got starts at 1 only so that the first pass runs.
            for (int n = 0, got = 1; n < frame.Length && got > 0; n += got)
            {
                got = peer.Receive(frame, n, frame.Length - n, SocketFlags.None);
                // Once 4 bytes are in, the array grows to the Total_Length they hold (for example,
                // 00 00 00 21 gives 33), and the loop reads on to fill it. A closed peer, with
                // Receive returning 0, ends the loop and leaves a short frame.
                if (n + got == 4) Array.Resize(ref frame, frame[0] << 24 | frame[1] << 16 | frame[2] << 8 | frame[3]);
            }
            return frame;
        }

        [Fact]
        public void MessageServerSubmitsUcs2AndAnswersTerminate()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The accept runs on its own task so it can answer the login while server.Connect runs
            // on the test thread.
            var accept = Task.Run(() =>
            {
                var socket = listener.AcceptSocket();
                socket.ReceiveTimeout = 5000;
                // CMPP_CONNECT_RESP：同一流水号，Status 0
                var response = new byte[33];
                // Byte 3 is the low byte of Total_Length, 33: the 12-byte header plus a 21-byte
                // all-zero body. Bytes 4 and 7 make the Command_Id 0x80000001, and bytes 8 to 11
                // copy the Sequence_Id of the client's frame.
                response[3] = 33;
                response[4] = 0x80;
                response[7] = 0x01;
                Array.Copy(ReadFrame(socket), 8, response, 8, 4);
                socket.Send(response);
                return socket;
            });
            var server = new MessageServer("svc", "gw-key-1", "901234", "1064899");
            server.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // Result waits for the accept task, so the login has been answered before the send.
            using (var peer = accept.Result)
            {
                // 内容按 UCS-2 送出，短信中心不再转换
                server.SendMessage("1440312345601", "查询 ip");
                var submit = new CmppSubmit();
                Serializer.Deserialize(ReadFrame(peer), submit);
                // MsgFormat 8 is UCS-2 in CMPP.
                Assert.Equal(8, submit.MsgFormat);
                Assert.Equal("查询 ip", Extends.BytesToString(submit.MsgContent, submit.MsgFormat));

                // 网关要终止连接，回 CMPP_TERMINATE_RESP
                peer.Send(Serializer.Serialize(new CmppTerminate(), 9u));
                var response = Serializer.DeserializeHeader(ReadFrame(peer));
                // 0x80000002 is CMPP_TERMINATE_RESP, and the reply must echo the gateway's
                // Sequence_Id.
                Assert.Equal(0x80000002u, response.CommandId);
                Assert.Equal(9u, response.SequenceId);
            }
            listener.Stop();
        }

        [Fact]
        public void TextConversions()
        {
            // Format 8 gives two big-endian bytes per character; format 0 gives two bytes for 中
            // and one byte for A.
            Assert.Equal(new byte[] { 0x4E, 0x2D, 0x00, 0x41 }, Extends.StringToBytes("中A", 8));
            Assert.Equal(new byte[] { 0xD6, 0xD0, 0x41 }, Extends.StringToBytes("中A", 0));
            Assert.Equal("中A", Extends.BytesToString(new byte[] { 0xD6, 0xD0, 0x41 }, 0));
            // 开头的零高位字节留给第一个字符
            Assert.Equal("AB", Extends.BytesToString(new byte[] { 0x00, 0x41, 0x00, 0x42 }, 8));
            Assert.Equal("中", Extends.BytesToString(new byte[] { 0x4E, 0x2D }, 8));
        }
    }
}
