/*
 * Reads consecutive slices from an array with a cursor that only moves forward; each Read copies
 * count items and advances by that amount.
 */
using System;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms
{
    class ArrayReader<T>
    {
        T[] Source { get; set; }

        public int Position { get; private set; }

        public ArrayReader(T[] data)
        {
            if (data == null) throw new ArgumentNullException("data");

            Source = data;
            Position = 0;
        }

        public T[] Read(int count)
        {
            // E.g. with length 10 and Position 8, Read(3) throws because 11 > 10, and Position
            // stays 8.
            if (Position + count > Source.Length) throw new ArgumentOutOfRangeException("count");

            T[] buffer = new T[count];
            Array.Copy(Source, Position, buffer, 0, count);
            Position += count;
            return buffer;
        }
    }
}
