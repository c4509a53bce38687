using System;
using System.Linq;
using System.Text;

namespace Raldatro.CardManager.RemoteService.NorraTro.Library
{
	public static class BitHelper
	{
		/// <summary>
		/// Packs month (4 bits), day, hour (5 each), minute, second (6 each), a 22-bit gateway code
		/// and a 16-bit generator id into 64 bits, counting bit offsets from the left.
		/// </summary>
		static Byte[] GetMsgId(DateTime time, UInt32 gatewayCode, UInt16 generatorId)
		{
			var buffer = new Byte[8];
			// The value is reversed to big-endian so its low bits sit at the right end; a 4-byte
			// int keeps its low 4 bits from bit 28.
			SetBit(buffer, 0, BitConverter.GetBytes(time.Month).Reverse(), 28, 4);
			SetBit(buffer, 4, BitConverter.GetBytes(time.Day).Reverse(), 27, 5);
			SetBit(buffer, 9, BitConverter.GetBytes(time.Hour).Reverse(), 27, 5);
			SetBit(buffer, 14, BitConverter.GetBytes(time.Minute).Reverse(), 26, 6);
			SetBit(buffer, 20, BitConverter.GetBytes(time.Second).Reverse(), 26, 6);
			SetBit(buffer, 26, BitConverter.GetBytes(gatewayCode).Reverse(), 10, 22);
			// generatorId is a UInt16, so only 2 bytes are given and bits 0 to 15 are all of it.
			SetBit(buffer, 48, BitConverter.GetBytes(generatorId).Reverse(), 0, 16);
			return buffer;
		}

		static Byte[] Reverse( this Byte[] source)
		{
			Array.Reverse(source);
			return source;
		}

		/// <summary>
		/// 截取字节中的几位值。
		/// </summary>
		/// <param name="source">字节。</param>
		/// <param name="offset">从左数 offset 位开始。</param>
		/// <param name="count">截取几位。</param>
		public static Byte Substr(this Byte source, Int32 offset, Int32 count)
		{
			// The result is the selected bits moved left to the top of the byte, with the rest
			// zero.
			var target = source;
			// 先取出右侧不用的位
			var rightCount = 8 - offset - count;
			if (rightCount > 0)
			{
				// Shifting right and back clears the bits to the right of the selection, e.g.
				// 0b10110111 with offset 2 and count 3 gives 0b10110000.
				target = (Byte)((target >> rightCount) << rightCount);
			}
			// 将要截取的值移开左侧不用的位
			if (offset > 0)
			{
				target <<= offset;
			}
			return target;
		}

		/// <summary>
		/// 字节左移几位。
		/// </summary>
		/// <param name="source">字节。</param>
		/// <param name="count">左移位数。</param>
		public static Byte[] LeftMove(this Byte[] source, Int32 count)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (count < 0 || count > 8) throw new ArgumentOutOfRangeException(nameof(count));
			if (count == 0) return source;
			// 字节左移
			var target = new Byte[source.Length];
			Byte overflow = 0;
			for (int i = source.Length - 1; i > -1; i--)
			{

				// Runs from the last byte to the first so that bits carried out of byte i+1 go
				// into byte i; bits out of byte 0 are dropped.
				int m = source[i] << count;
				m |= overflow;
				overflow = (Byte)(m >> 8);
				target[i] = (Byte)m;
			}
			return target;
		}

		/// <summary>
		/// 字节右移几位。
		/// </summary>
		/// <param name="source">字节。</param>
		/// <param name="count">右移位数。</param>
		public static Byte[] RightMove(this Byte[] source, Int32 count)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (count < 0 || count > 8) throw new ArgumentOutOfRangeException(nameof(count));
			if (count == 0) return source;
			// 字节右移
			var target = new Byte[source.Length];
			Byte overflow = 0;
			for (int i = 0; i < source.Length; i++)
			{
				// Runs from the first byte to the last; bits carried out of the last byte are
				// dropped.
				target[i] = (Byte)((source[i] >> count) | overflow);
				// The carry keeps the low bits of the current byte shifted to the top of the next
				// byte, cut to 8 bits.
				overflow = (Byte)(source[i] << (8 - count));
			}
			return target;
		}


		/// <summary>
		/// Returns the selected bits aligned to the left in ceil(count/8) bytes, e.g. offset 3 and
		/// count 10 give 2 bytes.
		/// </summary>
		public static Byte[] Substr(this Byte[] source, int offset, int count)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (offset < 0 || offset >= source.Length * 8) throw new ArgumentOutOfRangeException(nameof(offset));
			if (count <= 0 || count > source.Length * 8 - offset) throw new ArgumentOutOfRangeException(nameof(count));

			// 分配新字节
			var bitOffset = offset % 8;
			var target = new Byte[(Int32)Math.Ceiling((Double)(bitOffset + count) / 8)];

			// 从源字节中复制数据
			var byteOffset = (Int32)Math.Floor((Double)offset / 8);
			for (int j = 0; j < target.Length; j++)
			{
				// Copies every byte the selection spans, starting at the byte that holds offset.
				target[j] = source[j + byteOffset];
			}

			// 左移截取的数据
			// Shifting right and then left by rightCount clears the trailing bits beyond the
			// selection; a selection that ends on a byte boundary (rightCount == 0) has none to clear.
			var rightCount = (8 - (bitOffset + count) % 8) % 8;
			if (rightCount > 0)
			{
				target = LeftMove(RightMove(target, rightCount), rightCount);
			}

			if (bitOffset > 0)
			{
				target = LeftMove(target, bitOffset);
			}

			Array.Resize(ref target, (Int32)Math.Ceiling((Double)count / 8));
			return target;
		}

		/// <summary>
		/// 将值合并到字节中。
		/// </summary>
		/// <param name="source">要填充的字节。</param>
		/// <param name="sourceOffset">要填充的位置。 指的是从左往右开始数。</param>
		/// <param name="targetOffset">要截取的数据开始位置。 指的是从左往右开始数。</param>
		/// <param name="count">要填充的字节数据长度，是要截取的数据的长度。</param>
		public static Byte SetBit(this Byte source, Int32 sourceOffset, Byte target, Int32 targetOffset, Int32 count)
		{
			if (sourceOffset < 0 || sourceOffset >= 8) throw new ArgumentOutOfRangeException(nameof(sourceOffset));
			if (targetOffset < 0 || targetOffset >= 8) throw new ArgumentOutOfRangeException(nameof(targetOffset));
			// The selection must fit within one byte on both sides.
			if (count <= 0 || count > 8 - targetOffset || count > 8 - sourceOffset) throw new ArgumentOutOfRangeException(nameof(count));

			var bits = Substr(target, targetOffset, count);

			// 将截取的数据右移动到目标位置
			if (sourceOffset > 0)
			{
				bits >>= sourceOffset;
			}
			// Bits are ORed in, so they can only be set, never cleared; the source byte should
			// start as zero there.
			return (Byte)(source | bits);
		}

		/// <summary>
		/// 将值合并到字节中。
		/// </summary>
		/// <param name="source">要填充的字节。</param>
		/// <param name="sourceOffset">要填充的位置。 指的是从左往右开始数。</param>
		/// <param name="targetOffset">要截取的数据开始位置。 指的是从左往右开始数。</param>
		/// <param name="count">要填充的字节数据长度，是要截取的数据的长度。</param>
		public static void SetBit(this Byte[] source, Int32 sourceOffset, Byte[] target, Int32 targetOffset, Int32 count)
		{
			var bits = Substr(target, targetOffset, count);

			// 将截取的数据右移动到目标位置
			var bitOffset = sourceOffset % 8;
			if (bitOffset > 0)
			{
				// Grown to the bytes the write spans, so the bits shifted out land in the next byte.
				Array.Resize(ref bits, (Int32)Math.Ceiling((Double)(bitOffset + count) / 8));
				bits = RightMove(bits, bitOffset);
			}

			// 将源字节和目标数据合并
			var byteOffset = (Int32)Math.Floor(sourceOffset / (Double)8);
			for (int i = 0; i < bits.Length; i++)
			{
				source[i + byteOffset] = (Byte)(source[i + byteOffset] | bits[i]);
			}
		}
	}
}
