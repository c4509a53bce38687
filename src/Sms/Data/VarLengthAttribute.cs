/*
 * Gives a property a byte length computed from another property of the same object, read by
 * reflection when Serializer asks for the length. The referenced property must come earlier in the
 * same object, because SetLength uses whatever value it holds at that moment. The computed value
 * is stored on this attribute instance.
 */
using System;
using System.Reflection;

namespace Raldatro.CardManager.RemoteService.NorraTro.Sms.Data
{
    /// <summary>
    /// 动态长度的属性。
    /// </summary>
    class VarLengthAttribute : Attribute, ILength
    {
        public Int32 Length { get; private set; }
        /// <summary>
        /// 属性的值对应的字节长度。
        /// </summary>
        UInt32 Multiplier { get; set; }
        /// <summary>
        /// 属性名称。
        /// </summary>
        String PropertyName { get; set; }

        public VarLengthAttribute(String propertyName)
        {
            PropertyName = propertyName;
        }

        public VarLengthAttribute(String propertyName, UInt32 multiplier)
        {
            PropertyName = propertyName;
            Multiplier = multiplier;
        }

        /// <summary>
        /// 设置长度。
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="target">属性对像</param>
        public void SetLength(Type type, Object target)
        {
            // Looks the name up among the public properties of type, and throws if there is none.
            var property = type.GetProperty(PropertyName);
            if (property == null)
            {
                throw new ApplicationException($"VarLength 定义 {type.FullName} 的字段名称无效 {PropertyName}");
            }
            UInt32 value = 0;
            if (property.PropertyType == typeof(Byte))
                value = (Byte)property.GetValue(target);
            else if (property.PropertyType == typeof(UInt32))
                value = (UInt32)property.GetValue(target);
            else
            {
                throw new NotSupportedException($"VarLength 定义 {type.FullName} 的字段名称 {PropertyName} 类型不能使用");
            }
            // Only Byte and UInt32 counts get this far. With Multiplier 32 and a count of 3,
            // Length becomes 96. With no multiplier, a count of 10 gives 10.
            if (Multiplier == 0)
            {
                Length = (Int32)value;
                return;
            }
            Length = (Int32)(value * Multiplier);
        }
    }//end class
}
