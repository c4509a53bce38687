/*
 * Holds a card lookup reply: the inherited status and message, plus a list of records that each
 * give a card's identifiers as strings.
 */
using System.Collections.Generic;

namespace Raldatro.CardManager.RemoteService.NorraTro.Data
{
    public class CardInfoResult : Result
    {
        /// <summary>
        /// Items are kept as received, and any count, including none, is accepted.
        /// </summary>
        public List<CardInfoItem> result { get; set; }

        public class CardInfoItem
        {
            /// <summary>
            /// 国际移动用户识别码
            /// </summary>
            public string IMSI { get; set; }

            /// <summary>
            /// 手机号码
            /// </summary>
            public string MSISDN { get; set; }

            /// <summary>
            /// ICCID
            /// </summary>
            public string ICCID { get; set; }
        }
    }
}
