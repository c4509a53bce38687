using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppTerminateResponse : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                // Like CmppTerminate, the message is only the 12-byte header.
                return 0x80000002;
            }
        }
    }//end class
}
