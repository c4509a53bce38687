// 替身（stand-in）：宿主的远程服务契约。
using System;
using Raldatro.CardManager.RemoteService.Data;

namespace Raldatro.CardManager.RemoteService
{
    public interface IService
    {
        bool GetCard(string sim, ref CardData card);
        bool Hello();
        bool IsSupportSms();
        bool SendSms(string sim, string command);
        QueryResult QuerySms(string sim, DateTime start, string command);
    }

    // 短信查询结果
    public class QueryResult
    {
        public string Content { get; set; }

        // 是否状态报告
        public bool IsStateReport { get; set; }
    }

    // 远程调用失败
    public class RemoteCallException : Exception
    {
        public RemoteCallException(string message) : base(message) { }
    }
}
