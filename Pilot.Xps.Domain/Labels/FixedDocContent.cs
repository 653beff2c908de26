/*
 * One entry of FixedDocInfo: a fixed document's name and its page numbers.
 */
using System.Collections.Generic;

namespace Pilot.Xps.Domain.Labels
{
    public class FixedDocContent
    {
        public string Name { get; set; }
        public List<int> Pages { get; set; }
    }
}
