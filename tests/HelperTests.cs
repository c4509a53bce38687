/*
 * Checks BitHelper's bit slicing, bit copying and shifting, and checks that SequenceGenerator
 * never hands out a value twice when two threads call it at once. The BitHelper cases fix its
 * rules: bit 0 is the most significant bit of the first byte, offsets run on across byte
 * boundaries, and results are left-aligned with the unused low bits set to zero. The generator
 * case counts the distinct values among two million calls.
 */
using System;
using System.Linq;
using System.Threading;
using Raldatro.CardManager.RemoteService.NorraTro.Library;
using Raldatro.CardManager.RemoteService.NorraTro.Sms;
using Xunit;

namespace Raldatro.CardManager.RemoteService.NorraTro.Tests
{
    public class HelperTests
    {
        [Fact]
        public void BitHelpers()
        {
            var source = new byte[] { 0xAB, 0xCD };
            // 落在字节边界上
            Assert.Equal(new byte[] { 0xAB, 0xCD }, BitHelper.Substr(source, 0, 16));
            Assert.Equal(new byte[] { 0xAB }, BitHelper.Substr(source, 0, 8));
            // 不在边界上：第 3 位起 10 位，左对齐，其余清零
            Assert.Equal(new byte[] { 0x5E, 0x40 }, BitHelper.Substr(source, 3, 10));
            // 跨入多一个字节的选取
            var three = new byte[] { 0xAB, 0xCD, 0xEF };
            // Bits 4 to 11 take the low nibble of 0xAB and the high nibble of 0xCD, which gives
            // 0xBC.
            Assert.Equal(new byte[] { 0xBC }, BitHelper.Substr(three, 4, 8));
            // Bits 6 to 17 touch all three bytes: 11 from 0xAB, all of 0xCD, then 11 from 0xEF.
            // That makes 111100110111, which padded becomes 0xF3 0x70.
            Assert.Equal(new byte[] { 0xF3, 0x70 }, BitHelper.Substr(three, 6, 12));

            var target = new byte[4];
            // The arguments are target, target bit offset, source, source bit offset and bit
            // count; only the named bits change, and the rest of the target stays zero.
            BitHelper.SetBit(target, 8, new byte[] { 0xFF }, 0, 8);
            Assert.Equal(new byte[] { 0x00, 0xFF, 0x00, 0x00 }, target);
            target = new byte[4];
            // The four high bits of 0xF0 land on target bits 18 to 21, which are bits 2 to 5 of
            // byte 2: 00111100, or 0x3C.
            BitHelper.SetBit(target, 18, new byte[] { 0xF0 }, 0, 4);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x3C, 0x00 }, target);
            target = new byte[3];
            // Starting at bit 4, the eight bits straddle bytes 0 and 1.
            BitHelper.SetBit(target, 4, new byte[] { 0xFF }, 0, 8);
            Assert.Equal(new byte[] { 0x0F, 0xF0, 0x00 }, target);
            target = new byte[3];
            // Source offset 27 is bit 3 of the fourth byte. 0x1B is 00011011, so the five bits
            // 11011 go to target bits 6 to 10: 11 ends byte 0 (0x03) and 011 starts byte 1 (0x60).
            BitHelper.SetBit(target, 6, new byte[] { 0, 0, 0, 0x1B }, 27, 5);
            Assert.Equal(new byte[] { 0x03, 0x60, 0x00 }, target);

            Assert.Equal(new byte[] { 0x02, 0x02 }, BitHelper.LeftMove(new byte[] { 0x01, 0x01 }, 1));
            // The low bit of byte 0 moves into the top of byte 1, so the shift runs over the whole
            // array rather than byte by byte.
            Assert.Equal(new byte[] { 0x00, 0x80 }, BitHelper.RightMove(new byte[] { 0x01, 0x00 }, 1));
            // Shifts of 9 and of -1 are both refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => BitHelper.LeftMove(new byte[] { 0x01, 0x01 }, 9));
            Assert.Throws<ArgumentOutOfRangeException>(() => BitHelper.RightMove(new byte[] { 0x01, 0x01 }, -1));
        }

        [Fact]
        public void SequenceGeneratorGivesDistinctValuesUnderParallelCalls()
        {
            var generator = new SequenceGenerator();
            var values = new uint[2][];
            var threads = new Thread[2];
            for (int t = 0; t < 2; t++)
            {
                // The array is declared inside the loop so that each thread's lambda captures its
                // own array; the lambda never reads t, whose value would have moved on by the time
                // the thread runs.
                var list = values[t] = new uint[1000000];
                threads[t] = new Thread(() => { for (int i = 0; i < list.Length; i++) list[i] = generator.Next(); });
            }
            foreach (var thread in threads) thread.Start();
            foreach (var thread in threads) thread.Join();
            // Two million distinct values from two million calls means no value was given twice,
            // even while both threads called Next together.
            Assert.Equal(2000000, values.SelectMany(v => v).Distinct().Count());
        }
    }
}
