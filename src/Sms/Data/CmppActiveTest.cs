/*
 * Message body with no writable fields, so it serializes to an empty body behind a 12-byte header.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppActiveTest : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x00000008;
            }
        }
    }//end class
}
