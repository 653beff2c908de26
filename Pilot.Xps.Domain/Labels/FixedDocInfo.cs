using System.Collections.Generic;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// Which parts of the fixed document the labels and the barcode were added to; kept in the
    /// package as /FixedDocInfo.xml.
    /// </summary>
    public class FixedDocInfo
    {
        public List<FixedDocContent> FixedDocContents { get; set; }
    }
}
