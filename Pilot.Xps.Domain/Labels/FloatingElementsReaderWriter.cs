/*
 * Writes extra parts into the package held by the document stream. Each graphic-layer element gets
 * a serialized part plus an optional content part, and the text-label and barcode configurations
 * get one part each. Every public call opens the package read-write on the stream and disposes it
 * before returning, so the calls are independent and may come in any order. The stream must be
 * readable, writable and seekable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// Keeps the floating graphic-layer elements, text labels and barcode in parts of their own in
    /// the document's package, so that a viewer lays them over the pages instead of into them.
    /// </summary>
    internal class FloatingElementsReaderWriter
    {
        private const string FloatingRelationshipType = "urn:pilot:xps:floating";
        private const string FloatingContentType = "application/x-welletec.floating+xml";
        private const string GraphicLayerContentType = "application/x-welletec.graphiclayer";

        public void WriteGraphicLayer(Stream docStream, List<GraphicLayerElement> elements)
        {
            // A null or empty list leaves the stream untouched, and the package is never opened.
            if (elements == null || elements.Count == 0)
                return;
            using (var package = Package.Open(docStream, FileMode.Open, FileAccess.ReadWrite))
            {
                foreach (var element in elements)
                {
                    // Part names use the element id in the "N" format, 32 hex digits without
                    // hyphens, so each element gets its own part. Its content part shares that
                    // name, with the content type as the extension.
                    var name = "/GraphicLayer/" + element.ElementId.ToString("N");
                    using (var stream = XpsTools.GetStreamInPackage(package, FloatingRelationshipType + ":element:" + element.ElementId,
                               name + ".xml", FloatingContentType, true))
                        element.Serialize(stream);
                    // An element without content gets only its serialized part.
                    if (element.GraphicLayerElementContent == null)
                        continue;
                    using (var stream = XpsTools.GetStreamInPackage(package, FloatingRelationshipType + ":content:" + element.ElementId,
                               name + "." + element.ContentType, GraphicLayerContentType, true))
                    using (var content = element.GraphicLayerElementContent.GetStream())
                    {
                        // Rewound so the whole content is copied even if the stream was read
                        // before.
                        content.Position = 0;
                        content.CopyTo(stream);
                    }
                }
            }
        }

        public void WriteLabel(Stream docStream, string textLabels, Dictionary<string, object> attributes)
        {
            Write(docStream, textLabels, attributes, "/FloatingTextLabels.xml", ":text_label");
        }

        public void WriteBarcode(Stream docStream, string barcode, Dictionary<string, object> attributes)
        {
            Write(docStream, barcode, attributes, "/FloatingBarcode.xml", ":barcode");
        }

        /// <summary>
        /// Writes the configuration with its {attribute} placeholders filled in.
        /// </summary>
        private static void Write(Stream docStream, string configuration, Dictionary<string, object> attributes, string partName, string kind)
        {
            // A configuration that does not parse as XML writes nothing.
            var root = XpsTools.TryParseXml(configuration);
            if (root == null)
                return;
            // Placeholders are filled in the text attribute when an element has one. Otherwise
            // they are filled only in leaf elements with non-empty text, so container elements
            // keep their child markup.
            foreach (var element in root.DescendantsAndSelf())
            {
                var text = element.Attribute(BarcodeLabelsConstants.TEXT);
                if (text != null)
                    text.Value = text.Value.Format(attributes);
                else if (!element.HasElements && !string.IsNullOrEmpty(element.Value))
                    element.Value = element.Value.Format(attributes);
            }

            using (var package = Package.Open(docStream, FileMode.Open, FileAccess.ReadWrite))
            using (var stream = XpsTools.GetStreamInPackage(package, FloatingRelationshipType + kind, partName, FloatingContentType, true))
                root.Save(stream);
        }
    }
}
