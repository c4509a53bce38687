/*
 * Login request body. It serializes as SourceAddr padded to 6 bytes, AuthenticatorSource of
 * exactly 16 bytes, the Version byte and a 4-byte big-endian TimeStamp, giving 27 body bytes.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppConnect : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x00000001;
            }
        }

        [Length(6)]
        public String SourceAddr { get; set; }
        [Length(16)]
        public Byte[] AuthenticatorSource { get; set; }
        public Byte Version { get; set; }
        public UInt32 TimeStamp { get; set; }

        public CmppConnect()
        {
            Version = 0x30;
        }
    }//end class
}
