// 替身（stand-in）：厂商框架的编号生成器。
using System;

namespace Raldatro.Framework.Data
{
    /// <summary>
    /// 从 min 数到 max，之后再从 min 开始；多线程安全。
    /// </summary>
    public class IdGenerator
    {
        Int32 Min { get; set; }
        Int32 Max { get; set; }
        Int32 Current { get; set; }
        Object Locker { get; set; }

        public IdGenerator(Int32 min, Int32 max)
        {
            Min = min;
            Max = max;
            Current = min - 1;
            Locker = new Object();
        }

        public Int32 Next()
        {
            lock (Locker)
            {
                Current = Current >= Max ? Min : Current + 1;
                return Current;
            }
        }
    }
}
