/*
 * Hands out consecutive UInt32 numbers under a lock, so concurrent callers never receive the same
 * value from one instance.
 */
using System;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    /// <summary>
    /// Sms 序列号顺序号生成器。
    /// </summary>
    public class SequenceGenerator
    {
        /// <summary>
        /// Holds the last number issued, so the first Next returns start, or 1 with the default
        /// constructor. For example, start 100 gives 100, 101, 102 and so on.
        /// </summary>
        uint Store;
        object Locker;

        public SequenceGenerator()
        {
            Store = 0;
            Locker = new Object();
        }

        public SequenceGenerator(UInt32 start)
        {
            Store = start - 1;
            Locker = new Object();
        }

        public UInt32 Next()
        {
            lock (Locker)
            {
                Store++;
                return Store;
            }
        }
    }//end class
}
