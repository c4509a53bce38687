/*
 * Reply body whose command id is CmppActiveTest's with the high bit set. Its single Reserved byte
 * makes TotalLength 13.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppActiveTestResponse : IMessageBody 
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x80000008;
            }
        }

        public Byte Reserved { get; set; }
    }//end class
}
