/*
 * Query reply read as Time, QueryType and QueryCode, followed by eight 4-byte big-endian counters,
 * 51 bytes in all. It is not an IMessageBody, so it can only be deserialized.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppQueryResponse
    {
        [Length(8)]
        public String Time { get; set; }
        public Byte QueryType { get; set; }
        [Length(10)]
        public String QueryCode { get; set; }
        public UInt32 MtTlMsg { get; set; }
        public UInt32 MtTlUsr { get; set; }
        public UInt32 MtScs { get; set; }
        public UInt32 MtWt { get; set; }
        public UInt32 MtFl { get; set; }
        public UInt32 MoScs { get; set; }
        public UInt32 MoWt { get; set; }
        public UInt32 MoFl { get; set; }
    }//end class
}
