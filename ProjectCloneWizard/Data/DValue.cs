using System;

namespace ProjectCloneWizard.Data
{
    /// <summary>
    /// An attribute value; two values are equal when they hold equal values.
    /// </summary>
    public class DValue
    {
        public object Value { get; private set; }

        public DateTime? DateValue => Value as DateTime?;

        public static DValue GetDValue(object value)
        {
            return new DValue { Value = value };
        }

        public override bool Equals(object obj)
        {
            return obj is DValue other && Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return Value?.GetHashCode() ?? 0;
        }
    }
}
