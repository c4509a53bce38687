/*
 * Twelve-byte frame header made of three big-endian UInt32 fields. Serializer writes it before
 * every body and reads it back first.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    /// <summary>
    /// Sms 消息头对像。
    /// </summary>
    public class MessageHeader
    {
        /// <summary>
        /// 获取或设置消息总长度。
        /// </summary>
        public UInt32 TotalLength { get; set; }
        /// <summary>
        /// 获取或设置消息头定义的命令号。
        /// </summary>
        public UInt32 CommandId { get; set; }
        /// <summary>
        /// 消息流水号，顺序累加，步长为1，循环使用（一对请求和应答消息的流水号必须相同）
        /// </summary>
        public UInt32 SequenceId { get; set; }

        public static MessageHeader Create(IMessageBody body, UInt32 bodyLength, UInt32 sequenceId)
        {
            var header = new MessageHeader();
            header.CommandId = body.CommandId;
            header.SequenceId = sequenceId;
            // TotalLength also counts the header's own three 4-byte fields. For example, a 27-byte
            // body gives a TotalLength of 39.
            header.TotalLength = bodyLength + 4 + 4 + 4;
            return header;
        }
    }//end class
}
