/*
 * Gives a string or byte-array property the fixed byte width that Serializer writes and reads for
 * it.
 */
using System;
namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    class LengthAttribute : Attribute, ILength
    {
        public Int32 Length { get; private set; }

        public LengthAttribute(Int32 length)
        {
            Length = length;
        }
    }//end class
}
