/*
 * Outgoing message body whose size depends on two counts: 151 fixed bytes, plus 32 bytes per
 * DestUsrTl and MsgLength bytes of content. For example, DestUsrTl 2 and MsgLength 10 give 151 +
 * 64 + 10 = 225 body bytes and a TotalLength of 237.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppSubmit : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x00000004;
            }
        }

        [Length(8)]
        public Byte[] MsgId { get; set; }
        public Byte PkTotal { get; set; }
        public Byte PkNumber { get; set; }
        public Byte RegisteredDelivery { get; set; }
        public Byte MsgLevel { get; set; }
        [Length(10)]
        public String ServiceId { get; set; }
        public Byte FeeUserType { get; set; }
        [Length(32)]
        public String FeeTerminalId { get; set; }
        public Byte FeeTerminalType { get; set; }
        public Byte TpPid { get; set; }
        public Byte TpUdhi { get; set; }
        public Byte MsgFormat { get; set; }
        [Length(6)]
        public String MsgSrc { get; set; }
        [Length(2)]
        public String FeeType { get; set; }
        [Length(6)]
        public String FeeCode { get; set; }
        [Length(17)]
        public String ValidTime { get; set; }
        [Length(17)]
        public String AtTime { get; set; }
        [Length(21)]
        public String SrcId { get; set; }
        public Byte DestUsrTl { get; set; }
        /// <summary>
        /// Padded to DestUsrTl × 32 bytes, so DestUsrTl must be set before serializing. A string
        /// whose GBK encoding is longer than that throws.
        /// </summary>
        [VarLength(nameof(DestUsrTl), 32)]
        public String DestTerminalId { get; set; }
        public Byte DestTerminalType { get; set; }
        public Byte MsgLength { get; set; }
        /// <summary>
        /// Serialize throws unless this array's length equals MsgLength exactly.
        /// </summary>
        [VarLength(nameof(MsgLength))]
        public Byte[] MsgContent { get; set; }
        [Length(20)]
        public String LinkId { get; set; }
    }//end class
}
