namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    /// <summary>
    /// 消息体
    /// </summary>
    public interface IMessageBody
    {
        /// <summary>
        /// 对应的命令标识
        /// </summary>
        uint CommandId { get; }
    }
}
