/*
 * Acknowledgement body made of an 8-byte MsgId and a 4-byte Result. Serialize throws unless MsgId
 * is exactly 8 bytes.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppDeliverResponse : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x80000005;
            }
        }

        [Length(8)]
        public Byte[] MsgId { get; set; }

        public UInt32 Result { get; set; }
    }//end class
}
