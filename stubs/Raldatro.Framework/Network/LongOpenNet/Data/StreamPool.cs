// 替身（stand-in）：厂商框架的数据流池。本替身每帧新建 MemoryStream，不需要池中的任何成员。
namespace Raldatro.Framework.Network.LongOpenNet.Data
{
    public class StreamPool
    {
    }
}
