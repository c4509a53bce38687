namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    /// <summary>
    /// CMPP 信息格式 Msg_Fmt。
    /// </summary>
    enum Format
    {
        /// <summary>
        /// 8:ISO/IEC10646，即 UCS-2
        /// </summary>
        UCS2 = 8
    }
}
