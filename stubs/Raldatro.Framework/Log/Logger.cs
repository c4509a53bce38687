// 替身（stand-in）：厂商框架的静态日志入口，转到 LoggerHelper。
using System;

namespace Raldatro.Framework.Log
{
    public static class Logger
    {
        public static void DebugFormat(String format, params Object[] args)
        {
            LoggerHelper.GetLogger().DebugFormat(format, args);
        }

        public static void Warn(String message, Exception exception)
        {
            LoggerHelper.GetLogger().Warn(message, exception);
        }
    }
}
