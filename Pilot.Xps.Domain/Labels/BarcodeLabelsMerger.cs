/*
 * Adds text labels and at most one barcode to a document stream. The page sizes read from the
 * stream drive both the label glyphs and where the barcode goes, and the writer's result is
 * returned. The stream is rewound before each read, so callers may pass it at any position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Pilot.Xps.Domain.Print;
using Pilot.Xps.Domain.Render;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// Draws the configured text labels and the barcode into the pages of a document.
    /// </summary>
    internal class BarcodeLabelsMerger
    {
        private readonly IXpsWriter _xpsWriter;
        private readonly IBarCodeCreator _barcodeCreator;

        public BarcodeLabelsMerger(IXpsWriter xpsWriter, IBarCodeCreator barcodeCreator)
        {
            _xpsWriter = xpsWriter;
            _barcodeCreator = barcodeCreator;
        }

        /// <summary>
        /// Returns the input stream when there is nothing to add.
        /// </summary>
        public Stream Merge(Stream docStream, string textLabelConfiguration, string barcodeConfiguration,
            Dictionary<string, object> attributes, List<string> attributeNames)
        {
            // The stream comes back untouched and unrewound only when both configurations are null
            // or empty. Either one alone is enough to go on.
            if (string.IsNullOrEmpty(textLabelConfiguration) && string.IsNullOrEmpty(barcodeConfiguration))
                return docStream;

            docStream.Position = 0;
            var pageSizes = _xpsWriter.GetPagesSizes(docStream);
            var textLabels = _xpsWriter.GenerateGlyphsFromTextLabels(textLabelConfiguration, pageSizes, attributes, attributeNames);

            // Stays null when there is no barcode description or the document has no pages. In
            // that case it is passed to the writer as null.
            Tuple<Tuple<string, Uri, Stream, int>, HorizontalAlignment, VerticalAlignment, double> barcode = null;
            var description = XpsTools.GetBarcode(barcodeConfiguration);
            // The page-count check keeps the index below valid: with no pages, the clamp would
            // give -1.
            if (description != null && pageSizes.Count > 0)
            {
                if (description.TextBlock != null)
                    description.TextBlock.Text = description.TextBlock.Text.Format(attributes);
                // Takes the first page of the parsed range, or page 1 when the range yields none.
                // It is clamped to 1..page count and made zero-based, so page 7 of a 5-page
                // document gives index 4 and page 0 gives index 0.
                var page = PagesPrintOrder.Parse(description.PageRange, pageSizes.Count, 1).DefaultIfEmpty(1).First();
                var pageIndex = Math.Min(Math.Max(page, 1), pageSizes.Count) - 1;
                var barcodeXps = _barcodeCreator.GetBarcodeForXps(description, pageSizes[pageIndex]);
                // The writer's three barcode values are regrouped with the page index, then paired
                // with the description's alignments and angle.
                barcode = Tuple.Create(
                    new Tuple<string, Uri, Stream, int>(barcodeXps.Item1, barcodeXps.Item2, barcodeXps.Item3, pageIndex),
                    description.HorizontalAlignment, description.VerticalAlignment, description.Angle);
            }

            docStream.Position = 0;
            return _xpsWriter.AddTextLabelsAndBarcode(docStream, textLabels, barcode);
        }
    }
}
