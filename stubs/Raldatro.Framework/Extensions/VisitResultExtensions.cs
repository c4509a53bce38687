// 替身（stand-in）：厂商框架的扩展方法。
using System;
using Raldatro.Framework.Http.Web;

namespace Raldatro.Framework.Extensions
{
    public static class VisitResultExtensions
    {
        /// <summary>
        /// 读出应答正文。
        /// </summary>
        public static String GetText(this VisitResult result)
        {
            return result.Response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
    }
}
