/*
 * Incoming message body, read field by field. The fixed-width parts total 97 bytes, plus MsgLength
 * bytes of content.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppDeliver
    {
        [Length(8)]
        public Byte[] MsgId { get; set; }
        [Length(21)]
        public String DestId { get; set; }
        [Length(10)]
        public String ServiceId { get; set; }
        public Byte TpPid { get; set; }
        public Byte TpUdhi { get; set; }
        public Byte MsgFormat { get; set; }
        [Length(32)]
        public String SrcTerminalId { get; set; }
        public Byte SrcTerminalType { get; set; }
        public Byte RegisteredDelivery { get; set; }        
        public Byte MsgLength { get; set; }
        /// <summary>
        /// MsgLength must already have been read when this field is reached, because its value sets
        /// how many content bytes are taken.
        /// </summary>
        [VarLength(nameof(MsgLength))]
        public Byte[] MsgContent { get; set; }
        [Length(20)]
        public String LinkId { get; set; }
    }//end class
}
