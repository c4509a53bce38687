using System;
using System.Text;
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
            submit.MsgLength = (byte)submit.MsgContent.Length;

            var buffer = Serializer.Serialize(submit, 7u);

            // 12 头 + 固定 151 + 2 个接收号码各 32 + 内容
            Assert.Equal(12 + 151 + 64 + submit.MsgLength, buffer.Length);
            var read = new CmppSubmit();
            var header = Serializer.Deserialize(buffer, read);
            Assert.Equal((uint)buffer.Length, header.TotalLength);
            Assert.Equal(0x00000004u, header.CommandId);
            Assert.Equal(7u, header.SequenceId);
            Assert.Equal("13800000001", read.DestTerminalId);
            Assert.Equal("查询 ip", Extends.BytesToString(read.MsgContent, read.MsgFormat));
            Assert.Equal("1064899", read.SrcId);
        }

        [Fact]
        public void HeaderMustMatchItsTotalLength()
        {
            var buffer = Serializer.Serialize(new CmppActiveTestResponse(), 1u);
            Assert.Equal(13u, Serializer.DeserializeHeader(buffer).TotalLength);
            Assert.Throws<ArgumentOutOfRangeException>(() => Serializer.DeserializeHeader(new byte[buffer.Length + 1]));
            Assert.Throws<ArgumentOutOfRangeException>(() => Serializer.DeserializeHeader(new byte[8]));
        }

        [Fact]
        public void LongMessageJoinsPartsInIndexOrder()
        {
            var number = "long-" + Guid.NewGuid();
            string content;
            new LongMessage(number, Part(2, "世界"));
            Assert.False(new LongMessage(number, Part(2, "世界")).GetContent(number, out content));
            Assert.True(new LongMessage(number, Part(1, "你好")).GetContent(number, out content));
            Assert.Equal("你好世界", content);

            var wrongFirst = Part(1, "x");
            wrongFirst[0] = 0x04;
            Assert.Throws<FormatException>(() => new LongMessage(number, wrongFirst));
            var wrongThird = Part(1, "x");
            wrongThird[2] = 0x04;
            Assert.Throws<FormatException>(() => new LongMessage(number, wrongThird));
        }

        static byte[] Part(byte index, string text)
        {
            var body = Encoding.BigEndianUnicode.GetBytes(text);
            var buffer = new byte[6 + body.Length];
            new byte[] { 0x05, 0x00, 0x03, 0x2A, 0x02, index }.CopyTo(buffer, 0);
            body.CopyTo(buffer, 6);
            return buffer;
        }

        [Fact]
        public void TextConversions()
        {
            Assert.Equal(new byte[] { 0x4E, 0x2D, 0x00, 0x41 }, Extends.StringToBytes("中A", 8));
            Assert.Equal(new byte[] { 0xD6, 0xD0, 0x41 }, Extends.StringToBytes("中A", 0));
            Assert.Equal("中A", Extends.BytesToString(new byte[] { 0xD6, 0xD0, 0x41 }, 0));
            // 开头的零高位字节留给第一个字符
            Assert.Equal("AB", Extends.BytesToString(new byte[] { 0x00, 0x41, 0x00, 0x42 }, 8));
            Assert.Equal("中", Extends.BytesToString(new byte[] { 0x4E, 0x2D }, 8));
        }
    }
}
