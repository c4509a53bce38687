/*
 * Reply to the login request, read as a 4-byte Status, a 16-byte AuthenticatorISMG string and a
 * Version byte. It is not an IMessageBody, so it can only be deserialized.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppConnectResponse
    {
        public UInt32 Status { get; set; }
        [Length(16)]
        public String AuthenticatorISMG { get; set; }
        public Byte Version { get; set; }

        /// <summary>
        /// Maps Status 0 through 4 to fixed texts. Any other value yields a generic text ending in
        /// the number.
        /// </summary>
        public String GetStatusMessage()
        {
            switch (Status)
            {
                case 0:
                    return "正确";
                case 1:
                    return "消息结构错误";
                case 2:
                    return "非法源地址";
                case 3:
                    return "认证错误";
                case 4:
                    return "版本太高";
                default:
                    return $"其它错误 {Status}";
            }//end switch
        }

    }//end class
}
