/*
 * Query request body of 27 bytes. Time, QueryCode and Reserve are GBK strings zero-padded to 8, 10
 * and 8 bytes, placed around the QueryType byte.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class CmppQuery : IMessageBody
    {
        public UInt32 CommandId
        {
            get
            {
                return 0x00000006;
            }
        }

        [Length(8)]
        public String Time { get; set; }
        public Byte QueryType { get; set; }
        [Length(10)]
        public String QueryCode { get; set; }
        [Length(8)]
        public String Reserve { get; set; }
    }//end class
}
