/*
 * Fixed 71-byte record of MsgId, Stat, SubmitTime, DoneTime, DestTerminalId and SmscSequence. Its
 * string fields stop at the first zero byte when read.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppDeliverState
    {
        [Length(8)]
        public Byte[] MsgId { get; set; }
        [Length(7)]
        public String Stat { get; set; }
        [Length(10)]
        public String SubmitTime { get; set; }
        [Length(10)]
        public String DoneTime { get; set; }
        [Length(32)]
        public String DestTerminalId { get; set; }
        public UInt32 SmscSequence { get; set; }        
    }//end class
}
