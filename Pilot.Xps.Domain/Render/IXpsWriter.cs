/*
 * Edits XPS package streams. It builds glyph fragments for text labels from a configuration and
 * attribute values, then adds those labels and an optional barcode. It also injects graphic-layer
 * elements and reads page sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Pilot.Xps.Domain.Render
{
    internal interface IXpsWriter
    {
        List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration,
            List<Size> pageSizes, Dictionary<string, object> attributesValues, List<string> attributeNames);
        /// <summary>
        /// The barcode tuple carries the barcode fragment, its horizontal and vertical alignment,
        /// and a double.
        /// </summary>
        Stream AddTextLabelsAndBarcode(Stream sourceStream, List<Tuple<string, Uri, Stream, int>> textLabels,
            Tuple<Tuple<string, Uri, Stream, int>, HorizontalAlignment, VerticalAlignment, double> barcode = null);
        Size GetFirstPageSizeFromXps(Stream docStream);
        Stream InjectGraphicLayerElements(Stream sourceStream, List<GraphicLayerElement> graphicLayerElements);
        List<Size> GetPagesSizes(Stream docStream);
    }
}
