using System.Collections.Generic;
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
}
