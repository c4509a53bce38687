/*
 * Submit reply read as an 8-byte MsgId followed by a 4-byte Result.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppSubmitResponse
    {
        [Length(8)]
        public Byte[] MsgId { get; set; }
        public UInt32 Result { get; set; }
    }//end class
}
