// 替身（stand-in）：厂商框架的日志，交给 log4net，写到标准错误，程序自己的输出保持清楚。
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Raldatro.Framework.Log
{
    public static class LoggerHelper
    {
        static ILog Log { get; set; }

        static LoggerHelper()
        {
            var assembly = typeof(LoggerHelper).Assembly;
            var appender = new ConsoleAppender();
            appender.Target = ConsoleAppender.ConsoleError;
            appender.Layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(assembly), appender);
            Log = LogManager.GetLogger(assembly, "Raldatro");
        }

        public static ILog GetLogger()
        {
            return Log;
        }
    }
}
