using System;
using System.Security.Cryptography;

namespace Raldatro.CardManager.RemoteService.NorraTro.Library
{
    /// <summary>
    /// MD5 摘要，用于 CMPP 登录认证码。
    /// </summary>
    public class Md5Helper
    {
        public Byte[] ComputeHash(Byte[] buffer)
        {
            return MD5.HashData(buffer);
        }
    }
}
