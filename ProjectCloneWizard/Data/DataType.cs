/*
 * Keeps only a type's name, read at construction.
 */
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Data
{
    public class DataType
    {
        public DataType(IType source)
        {
            Name = source.Name;
        }

        public string Name { get; }
    }
}
