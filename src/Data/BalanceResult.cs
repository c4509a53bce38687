/*
 * Holds a balance reply: the inherited status and message, plus a list of balance strings.
 */
using System.Collections.Generic;

namespace Raldatro.CardManager.RemoteService.NorraTro.Data
{
    public class BalanceResult : Result
    {
        public List<BalanceItem> result { get; set; }

        public class BalanceItem
        {
            public string balance { get; set; }
        }
    }
}
