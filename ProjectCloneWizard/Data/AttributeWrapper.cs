/*
 * Copies an attribute's name, type and configuration into a plain object when it is constructed.
 */
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Data
{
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
}
