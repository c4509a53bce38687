/*
 * Holds a real-time usage reply: each result item carries a list of GPRS product records giving
 * total, used and remaining amounts.
 */
using System.Collections.Generic;

namespace Raldatro.CardManager.RemoteService.NorraTro.Data
{
    public class RealTimeInfoResult : Result
    {
        public List<Item> result { get; set; }

        public class Item
        {
            public List<gprsItem> gprs { get; set; }
        }

        public class gprsItem
        {
            /// <summary>
            /// The amounts are kept as text, so parse them before doing arithmetic.
            /// </summary>
            public string total { get; set; }
            public string prodid { get; set; }
            public string left { get; set; }
            public string prodname { get; set; }
            public string used { get; set; }
        }
    }
}
