/*
 * Copies a person's display name and positions at construction; ToList makes a new list, so later
 * changes to the source list don't show.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Data
{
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
}
