/*
 * Keeps only the latest reply or status report per phone number in MemoryCache.Default, under keys
 * prefixed MessageContent: so they stay apart from long-message parts. Each write replaces the
 * previous entry and expires one minute later, after which readers get null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    // 临时存储短信的容器
    class MessageContent : IMessageContent
    {
        ObjectCache Cache = MemoryCache.Default;

        private string MergeKey(string number)
        {
            return String.Format("MessageContent:{0}", number);
        }

        public Message Get(string number)
        {
            object data = Cache.Get(MergeKey(number));

            // Also null when the key holds something other than a Message.
            if (data == null) return null;
            else return data as Message;
        }

        public void Set(string number, string content)
        {
            string key = MergeKey(number);
            var value = new Message();
            // Received text is always stored as Ok; status reports go through SetState instead.
            value.State = MessageState.Ok;
            value.Content = content;
            CacheItem item = new CacheItem(key, value);
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = DateTime.Now.AddMinutes(1);         // 1 分钟有效
            Cache.Set(item, policy);
        }

        public void SetState(string number, MessageState state, string content)
        {
            string key = MergeKey(number);
            var value = new Message();
            value.State = state;
            value.Content = content;
            CacheItem item = new CacheItem(key, value);
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = DateTime.Now.AddMinutes(1);         // 1 分钟有效
            Cache.Set(item, policy);
        }

        public void Remove(string number)
        {
            Cache.Remove(MergeKey(number));    // 移除 number 对应消息
        }
    }
}
