/*
 * Body with no fields. Serializing it yields only the 12-byte header carrying its command id.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppTerminate : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x00000002;
            }
        }
    }//end class
}
