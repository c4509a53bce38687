/*
 * One cached entry: a reply's text, or a status report's state and raw status.
 */
using System.Runtime.Caching;
using Raldatro.Framework.Log;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    public class Message
    {
        public MessageState State { get; set; }

        public string Content { get; set; }
    }
}
