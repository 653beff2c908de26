using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Data
{
    /// <summary>
    /// An object as the object card shows it.
    /// </summary>
    public class DataObject
    {
        public DataObject(IDataObject source)
        {
            Title = source.GetTitle();
            Attributes = source.Attributes;
        }

        public string Title { get; }
        public IDictionary<string, object> Attributes { get; }
    }

    public class DataType
    {
        public DataType(IType source)
        {
            Name = source.Name;
        }

        public string Name { get; }
    }

    public class AttributeWrapper
    {
        public AttributeWrapper(IAttribute source)
        {
            Name = source.Name;
            Type = source.Type;
            Configuration = source.Configuration;
        }

        public string Name { get; }
        public AttributeType Type { get; }
        public string Configuration { get; }
    }

    public class Person
    {
        public Person(IPerson source)
        {
            DisplayName = source.DisplayName;
            Positions = source.Positions.ToList();
        }

        public string DisplayName { get; }
        public IList<IPosition> Positions { get; }
    }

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
