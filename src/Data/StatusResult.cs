/*
 * Holds a status reply: per-item STATUS strings, separate from the reply-level status field.
 */
using System.Collections.Generic;

namespace Raldatro.CardManager.RemoteService.NorraTro.Data
{
    public class StatusResult : Result
    {
        public List<StatusItem> result { get; set; }

        public class StatusItem
        {
            public string STATUS { get; set; }
        }
    }
}
