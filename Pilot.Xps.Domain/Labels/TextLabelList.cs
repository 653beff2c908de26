using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// The text labels of a configuration: the child elements of its root; none for an empty one.
    /// </summary>
    public class TextLabelList : IEnumerable<TextLabel>
    {
        private readonly List<TextLabel> _labels;

        public TextLabelList(string config)
        {
            _labels = string.IsNullOrEmpty(config)
                ? new List<TextLabel>()
                : XElement.Parse(config).Elements().Select(e => new TextLabel(e.ToString())).ToList();
        }

        public IEnumerator<TextLabel> GetEnumerator() => _labels.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
