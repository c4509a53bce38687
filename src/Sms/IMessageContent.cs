/*
 * Declares a store of messages keyed by number, with set, state update, lookup and removal, plus
 * the states a message can take.
 */
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    public interface IMessageContent
    {
        void Set(string number, string content);
        void SetState(string number, MessageState state, string content);
        Message Get(string number);
        void Remove(string number);
    }

    /// <summary>
    /// Ok is 0 and each later member counts up implicitly, so SendOk is 1.
    /// </summary>
    public enum MessageState
    {
        /// <summary>
        /// 处理成功
        /// </summary>
        Ok = 0,
        /// <summary>
        /// 发送成功
        /// </summary>
        SendOk,
        /// <summary>
        /// 号码没开通短信
        /// </summary>
        NoMessageService,
        /// <summary>
        /// 其他
        /// </summary>
        Other
    }
}
