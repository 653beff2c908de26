/*
 * Edits XPS packages held in streams: it places raster or XAML-rendered images on chosen pages,
 * turns text labels into glyph markup with embedded fonts, adds that markup and a barcode to
 * pages, and reads page sizes. The public edit methods open the source package read-only, write
 * changed page XML into a second in-memory package built from the source, and return that stream
 * rewound to position zero. Text labels take two steps: GenerateGlyphsFromTextLabels renders each
 * label through a throwaway one-page XPS to get Glyphs markup and a font stream per page, then
 * AddTextLabelsAndBarcode stores those fonts as parts and inserts the markup. Pages are located by
 * walking the fixed documents' PageContent entries in order with zero-based indexes.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Domain.GraphicLayer;
using Pilot.Xps.Domain.IO;
using Pilot.Xps.Domain.Labels;
using Pilot.Xps.Domain.Print;
using Pilot.Xps.Domain.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Pilot.Xps.Domain.Render
{
    /// <summary>
    /// Holds no instance fields; every method works only on the streams, lists and strings passed
    /// to it.
    /// </summary>
    class XpsWriter : IXpsWriter
    {   
        /// <summary>
        /// Name of the top-level canvas that groups injected graphic layer elements;
        /// InjectGraphicLayerElements looks it up so a second injection on the same page appends to
        /// the existing canvas instead of adding another one.
        /// </summary>
        private const string GraphicLayerElementsCanvasName = "graphicLayerElements";
        /// <summary>
        /// Part that holds the serialized FixedDocInfo record; AddTextLabelsAndBarcode reads it
        /// when present and rewrites it with the new entries appended.
        /// </summary>
        private const string FixedDocInfoPath = "/FixedDocInfo.xml";
        private const string FixedDocInfoContentType = "application/x-welletec.fixeddocinfo+xml";
        private const string FixedDocumentContentType = "application/vnd.ms-package.xps-fixeddocument+xml";
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";
        /// <summary>
        /// Used both to create font parts in the result package and to find the font part in the
        /// temporary package written by XpsDocumentWriter.
        /// </summary>
        private const string OpentypeFontContentType = "application/vnd.ms-package.obfuscated-opentype";
        /// <summary>
        /// Local name of the elements copied out of the temporary page as a label's text markup.
        /// </summary>
        private const string GlyphsElementName = "Glyphs";

        #region Public methods

        /// <summary>
        /// Returns the source stream itself when there is nothing to inject; otherwise the source
        /// is only read and a new stream positioned at zero is returned. PageNumber is used as a
        /// zero-based page index.
        /// </summary>
        public Stream InjectGraphicLayerElements(Stream sourceStream, List<GraphicLayerElement> graphicLayerElements)
        {
            if (graphicLayerElements == null || graphicLayerElements.Count == 0)
            {
                return sourceStream;
            }

            Stream resultStream = IoUtils.CreateMemoryStream(sourceStream);

            using (var sourcePackage = Package.Open(sourceStream, FileMode.Open, FileAccess.Read))
            using (var resultPackage = Package.Open(resultStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var elementsGroup = new List<List<GraphicLayerElement>>();
                // Only xaml and bitmap elements are kept, grouped by PageNumber in order of first
                // appearance, so elements for pages 2, 0, 2 give the groups [2, 2] and [0].
                foreach (var layer in graphicLayerElements.Where(l => l.ContentType == "xaml" || l.ContentType == "bitmap"))
                {
                    List<GraphicLayerElement> group = elementsGroup.FirstOrDefault(list => list.Any(element => element.PageNumber == layer.PageNumber));
                    if (group != null)
                    {
                        group.Add(layer);
                    }
                    else
                    {
                        elementsGroup.Add(new List<GraphicLayerElement> { layer });
                    }
                }

                foreach (var pageElements in elementsGroup)
                {
                    if (pageElements.Count == 0)
                    {
                        continue;
                    }

                    // All elements of a group share one page, so the first element's number
                    // selects it; GetSourcePagePart can throw for an index beyond the page count.
                    var sourcePagePart = GetSourcePagePart(sourcePackage, pageElements[0].PageNumber);
                    if (sourcePagePart == null)
                    {
                        // A page that cannot be found is skipped; the other pages still get their
                        // elements.
                        continue;
                    }


                    // Filled by the layer builders with one entry per temp image written; used
                    // afterwards both for the page relationships and for copying the files into
                    // the package.
                    var imagesFiles = new List<ImageInfo>(pageElements.Count);

                    using (var sourcePartStream = sourcePagePart.GetStream())
                    {
                        XElement xmlSource = XElement.Load(sourcePartStream);
                        XNamespace ns = xmlSource.GetDefaultNamespace();

                        // Only direct children of the FixedPage are searched for the named canvas,
                        // so a canvas nested deeper is not found and a new one is added.
                        XElement globalPathsCanvas = xmlSource.Nodes()
                            .FirstOrDefault(n => n is XElement && ((XElement)n).Attributes("Name").Any(atr => atr.Value.Equals(GraphicLayerElementsCanvasName))) as XElement;
                        if (globalPathsCanvas == null)
                        {
                            //Create full Path"es for paste images inside
                            var listOfLayerElements = CreatePathsWithImages(pageElements, imagesFiles, (double)xmlSource.Attribute(("Height")), (double)xmlSource.Attribute("Width"));
                            xmlSource.Add(XpsTools.TryParseXml(listOfLayerElements));
                        }
                        else
                        {
                            // The existing canvas keeps its own transform, and each element's
                            // Canvas is appended to it next to earlier injections.
                            var listOfLayerElements = GetListOfLayersForXps(pageElements, imagesFiles, (double)xmlSource.Attribute("Height"), (double)xmlSource.Attribute("Width"));
                            foreach (string pathElement in listOfLayerElements)
                            {
                                globalPathsCanvas.Add(XpsTools.TryParseXml(pathElement));
                            }
                        }

                        // Elements parsed from strings have no namespace; moving every element
                        // into the page's default namespace makes the new markup save as XPS
                        // elements rather than with an empty namespace.
                        foreach (XElement el in xmlSource.DescendantsAndSelf())
                            el.Name = ns + el.Name.LocalName;

                        // The result package was built from the source, so the same page URI
                        // exists there; opening its stream with FileMode.Create replaces the page
                        // content.
                        var newPagePart = resultPackage.GetPart(sourcePagePart.Uri);

                        using (var partStream = newPagePart.GetStream(FileMode.Create))
                        {
                            xmlSource.Save(partStream);
                        }
                        
                        // Each page gets a required-resource relationship to every image it
                        // references, using the same /Resources/ file name that the ImageBrush
                        // ImageSource points to.
                        foreach (ImageInfo fileInfo in imagesFiles)
                        {
                            var relUri = "/Resources/" + Path.GetFileName(fileInfo.Uri);

                            newPagePart.CreateRelationship(new Uri(relUri, UriKind.Relative), TargetMode.Internal,
                                "http://schemas.microsoft.com/xps/2005/06/required-resource");
                        }
                    }

                    // Images are copied only after the page XML is saved and its stream closed;
                    // each temp file is deleted once its bytes are in the resource part.
                    foreach (ImageInfo imageInfo in imagesFiles)
                    {
                        var relUri = "/Resources/" + Path.GetFileName(imageInfo.Uri);
                        var mimeType = "";
                        switch (imageInfo.XpsImageType)
                        {
                            case XpsImageType.PngImageType:
                                mimeType = "image/png";
                                break;
                            case XpsImageType.JpegImageType:
                                mimeType = "image/jpeg";
                                break;
                            default:
                                // Any image other than PNG or JPEG aborts the whole injection, and
                                // the group's temp files are removed first.
                                imagesFiles.ForEach(file => File.Delete(file.Uri));
                                throw new BadImageFormatException("Unknown image type");
                        }

                        using (var resPartStream = XpsTools.GetStreamInPackageAllowingMultipleFiles(resultPackage,
                            "http://schemas.microsoft.com/xps/2005/06/required-resource",
                            relUri,
                            mimeType))
                        {
                            using (var fileStream = File.Open(imageInfo.Uri, FileMode.Open))
                            {
                                fileStream.CopyTo(resPartStream);
                            }
                            File.Delete(imageInfo.Uri);
                        }
                    }
                }
            }
            // Rewinding lets the caller read the new package from the start.
            resultStream.Position = 0;
            return resultStream;
        }

        /// <summary>
        /// Returns null when the configuration holds no labels or no label yields glyphs; otherwise
        /// one tuple per label and page carrying the markup, the font part URI, the font stream and
        /// the zero-based page index.
        /// </summary>
        public List<Tuple<string, Uri, Stream, int>> GenerateGlyphsFromTextLabels(string textLabelsConfiguration,
            List<Size> pageSizes,
            Dictionary<string, object> attributesValues,
            List<string> attributeNames)
        {
            var textLabels = new TextLabelList(textLabelsConfiguration);
            if (!textLabels.Any())
            {
                return null;
            }

            var generatedTextLabels = new List<Tuple<string, Uri, Stream, int>>();

            foreach (var textLabel in textLabels)
            {
                //generate text label
                var textBlock = BarcodeLabelsDrawer.DrawTextBlock(textLabel);
                if (textBlock == null)
                {
                    continue;
                }

                // The page numbers from the range are one-based, hence the minus one when indexing
                // pageSizes and when storing the page index in the result.
                int[] arrayOfPageNumbers = PagesPrintOrder.Parse(textLabel.PageRange, pageSizes.Count, 1);

                foreach (int pageNumber in arrayOfPageNumbers)
                {
                    var pageSize = pageSizes[pageNumber - 1];

                    // Values are rebuilt for each page; with HideIfEmptyValue, missing attributes
                    // map to empty strings so their placeholders format to nothing, otherwise they
                    // are left out of the dictionary.
                    var attributesValuesWrapper = GetAttributesValues(attributeNames, attributesValues, textLabel.HideIfEmptyValue);

                    //replace fields with actual values
                    var inlinesCopy = textBlock.Inlines.ToList();
                    // Each Run's text is formatted with the attribute values and each LineBreak
                    // becomes a newline, flattening all inlines into one string.
                    var sb = new StringBuilder();
                    foreach (var inl in inlinesCopy)
                    {
                        if (inl is Run)
                            sb.Append(DictionaryStringFormatterEx.Format((inl as Run).Text, attributesValuesWrapper));
                        if (inl is LineBreak)
                            sb.AppendLine();
                    }

                    textBlock.Text = sb.ToString();

                    // A value starting with the deferred marker stands for a number not yet
                    // assigned; when the formatted text still contains the marker, no label is
                    // produced for this page.
                    var deferredNumber =
                        attributesValuesWrapper.Where(e => e.Value != null && e.Value.ToString().StartsWith(NumeratorDescription.Deferred))
                            .Select(e => (KeyValuePair<string, object>?)e)
                            .FirstOrDefault();

                    if (deferredNumber != null && sb.ToString().Contains(NumeratorDescription.Deferred))
                    {
                        continue;
                    }

                    // The label is positioned against this page's own size, so pages of different
                    // sizes give different offsets for the same label.
                    var result = GenerateGlyphsFromTextLabel(textLabel, textBlock, pageSize.Width, pageSize.Height);
                    if (result != null)
                        generatedTextLabels.Add(new Tuple<string, Uri, Stream, int>(result.Item1, result.Item2, result.Item3, pageNumber - 1));
                }
            }
            return generatedTextLabels.Count == 0 ? null : generatedTextLabels;
        }


        /// <summary>
        /// barcode bundles the barcode markup tuple, its alignments and a rotation angle in
        /// degrees; the inner tuple's last item is the zero-based page that receives it. Returns
        /// the source stream unchanged when both inputs are null.
        /// </summary>
        public Stream AddTextLabelsAndBarcode(Stream sourceStream,
             List<Tuple<string, Uri, Stream, int>> textLabels,
             Tuple<Tuple<string, Uri, Stream, int>, HorizontalAlignment, VerticalAlignment, double> barcode = null)

        {
            if (textLabels == null && barcode == null) return sourceStream;

            Stream resultStream = IoUtils.CreateMemoryStream(sourceStream);

            using (var sourcePackage = Package.Open(sourceStream, FileMode.Open, FileAccess.Read))
            using (var resultPackage = Package.Open(resultStream, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // Starts as an empty record and is replaced by the stored one when the package
                // already has the FixedDocInfo part, so earlier entries are kept and the new ones
                // appended.
                var fixedDocInfo = new FixedDocInfo { FixedDocContents = new List<FixedDocContent>() };
                XmlSerializer serializer = new XmlSerializer(typeof(FixedDocInfo));

                //Create or edit FixedDocInfo
                if (XpsTools.IsDataFileExist(resultPackage, FixedDocInfoPath, FixedDocInfoPath, FixedDocInfoContentType))
                {
                    using (var stm = XpsTools.GetStreamInPackage(resultPackage, FixedDocInfoPath, FixedDocInfoPath, FixedDocInfoContentType, false))
                    {

                        if (serializer.Deserialize(stm) is FixedDocInfo deserializedFixedDocInfo)
                            fixedDocInfo = deserializedFixedDocInfo;
                    }
                }

                var listOfFonts = new List<PackagePart>();

                // This second call, with true, supplies the stream that the updated record is
                // serialized into at the end of this block.
                using (var stm = XpsTools.GetStreamInPackage(resultPackage, FixedDocInfoPath, FixedDocInfoPath, FixedDocInfoContentType, true))
                {

                    //add text label fonts
                    if (textLabels != null &&
                        textLabels.Any())
                    {
                        // All text labels share a single text_label entry listing page 0,
                        // whichever pages actually carry them.
                        fixedDocInfo.FixedDocContents.Add(new FixedDocContent { Name = "text_label", Pages = new List<int> { 0 } });

                        // Each label tuple's font is stored as its own part, and its stream is
                        // consumed and disposed while doing so.
                        foreach (var textLabel in textLabels)
                        {
                            if (textLabel != null && textLabel.Item2 != null && textLabel.Item3 != null)
                            {
                                listOfFonts.Add(AddFontResourceToPackage(resultPackage, textLabel.Item2, textLabel.Item3));
                            }
                        }
                    }

                    if (barcode != null)
                    {
                        if (barcode.Item1 != null && barcode.Item1.Item2 != null && barcode.Item1.Item3 != null)
                        {
                            listOfFonts.Add(AddFontResourceToPackage(resultPackage, barcode.Item1.Item2, barcode.Item1.Item3));
                            fixedDocInfo.FixedDocContents.Add(new FixedDocContent { Name = "barcode", Pages = new List<int> { 0 } });
                        }
                    }
                    using (StreamWriter writer = new StreamWriter(stm))
                    {
                        serializer.Serialize(writer, fixedDocInfo);
                        writer.Flush();
                    }
                }

                //Find 'Pages' folder in .xps path and add text label to every page           
                List<PackagePart> sourcePages = sourcePackage.GetPages();
                // The angle is folded into the barcode markup once before the page loop, so each
                // page only inserts the rotated XML.
                RotateBarcodeOnPage(ref barcode);
                for (var i = 0; i < sourcePages.Count; i++)
                {
                    var sourcePagePart = sourcePages[i];
                    if (sourcePagePart == null)
                    {
                        continue;
                    }

                    using (var sourcePartStream = sourcePagePart.GetStream())
                    {
                        XElement xmlSource = XElement.Load(sourcePartStream);
                        XNamespace ns = xmlSource.GetDefaultNamespace();

                        // Named elements anywhere in the page are collected once, before anything
                        // is removed, to locate the previous barcode and text_label canvas.
                        var allContainers = xmlSource.Descendants().Where(e => e.Attribute("Name") != null).ToList();
                        var oldBarcode = allContainers.FirstOrDefault(e => e.Attribute("Name").Value.Equals("barcode"));
                        // An old barcode is dropped when a new barcode is supplied; otherwise it
                        // is re-added as the page's last child.
                        if (oldBarcode != null)
                        {
                            oldBarcode.Remove();
                            if (barcode == null)
                            {
                                xmlSource.Add(oldBarcode);
                            }
                        }

                        //old text_label(ы)
                        var foundCanvas = allContainers.FirstOrDefault(e => e.Attribute("Name").Value.Equals("text_label"));

                        int pageNumber = i;
                        // Only labels whose stored zero-based page index equals the loop index
                        // belong on this page.
                        if (textLabels != null && textLabels.Any())
                        {
                            //create new text_labels        
                            var labelsListForPageNumber = textLabels.Where(t => t.Item4 == pageNumber).ToList();
                            var constantTextLabel =
                                XpsTools.TryParseXml(GetLabelsInCanvas(labelsListForPageNumber, "text_label"));
                            if (constantTextLabel != null)
                            {
                                // Edit or Create <Canvas textBlockCanvasName > element
                                if (foundCanvas != null)
                                {
                                    // Children of the previous text_label canvas are appended
                                    // after the new labels in one combined canvas, and the old
                                    // canvas is removed, so the page keeps a single text_label
                                    // canvas.
                                    foreach (var textLabelNode in foundCanvas.Nodes())
                                        constantTextLabel.Add(textLabelNode as XElement);

                                    foundCanvas.Remove();
                                }
                                xmlSource.Add(constantTextLabel);
                            }
                        }

                        // The barcode goes only onto the page index carried in its inner tuple.
                        if (barcode != null && barcode.Item1 != null && barcode.Item1.Item4 == pageNumber)
                        {
                            XElement xamlBarcode = XpsTools.TryParseXml(barcode.Item1.Item1);
                            if (xamlBarcode != null)
                            {
                                xmlSource.Add(xamlBarcode);
                            }
                        }

                        foreach (XElement el in xmlSource.DescendantsAndSelf())
                            el.Name = ns + el.Name.LocalName;

                        var newPagePart = resultPackage.GetPart(sourcePagePart.Uri);

                        using (var partStream = newPagePart.GetStream(FileMode.Create))
                        {
                            xmlSource.Save(partStream);
                        }

                        // Every page gets a relationship to every font added in this call, whether
                        // or not its own labels use that font.
                        foreach (var pagePart in listOfFonts)
                        {
                            newPagePart.CreateRelationship(pagePart.Uri, TargetMode.Internal,
                              "http://schemas.microsoft.com/xps/2005/06/required-resource");
                        }
                    }
                }
            }
            resultStream.Position = 0;
            return resultStream;

        }
        #endregion



        #region Private Methods

        /// <summary>
        /// Wraps all layer elements in a new named canvas with an identity transform; Aggregate
        /// concatenates the element strings and needs at least one element.
        /// </summary>
        private string CreatePathsWithImages(List<GraphicLayerElement> graphicLayerElements, List<ImageInfo> imagesFiles, double pageHeight, double pageWidth)
        {
            StringBuilder globalPathsCanvas = new StringBuilder();
            globalPathsCanvas.AppendFormat(CultureInfo.InvariantCulture,
                "<Canvas Name=\"{0}\" RenderTransform=\"1, 0, 0, 1, 0, 0\">",
                GraphicLayerElementsCanvasName);

            var listOfLayerElements = GetListOfLayersForXps(graphicLayerElements, imagesFiles, pageHeight, pageWidth);
            globalPathsCanvas.Append(listOfLayerElements.Aggregate((i, j) => i + j) + "</Canvas>");
            return globalPathsCanvas.ToString();
        }

        /// <summary>
        /// Writes each element's image to a temp file, records its ImageInfo in imagesFiles, and
        /// returns one Canvas string per element whose transform places a Path filled with that
        /// image.
        /// </summary>
        private List<string> GetListOfLayersForXps(List<GraphicLayerElement> graphicLayerElements, List<ImageInfo> imagesFiles, double pageHeight, double pageWidth)
        {
            var listOfLayerElements = new List<string>();
            foreach (GraphicLayerElement graphicLayerElement in graphicLayerElements)
            {
                // A fresh GUID name per element keeps the temp files, and the resource part names
                // derived from them, distinct.
                var tempGraphicLayerImagePath = Path.Combine(SpecialDirectoryProvider.GetTempPath(), Guid.NewGuid() + ".png");

                switch (graphicLayerElement.ContentType)
                {
                    case "bitmap":
                        // Bitmap content is copied byte for byte, so the file holds whatever
                        // format the raster stream carries; ImageHelper reads the actual type
                        // later.
                        var contentElement = graphicLayerElement.GraphicLayerElementContent as RasterGraphicLayerElementContent;
                        using (var fileStream = File.Create(tempGraphicLayerImagePath))
                        {
                            contentElement.GetStream().CopyTo(fileStream);
                        }
                        break;
                    case "xaml":
                        RenderTargetBitmap renderTargetBitmap = null;

                        var xamlContentElement = graphicLayerElement.GraphicLayerElementContent.GetStream();
                        var graphicElementContentFactory = new GraphicElementContentFactory();
                        var graphicLayerElementContent = graphicElementContentFactory.MakeContent("xaml", xamlContentElement);

                        // Measuring with unlimited space and arranging at the desired size lays
                        // the element out so its rendered bounds can be read.
                        graphicLayerElementContent.Element.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                        graphicLayerElementContent.Element.Arrange(new Rect(graphicLayerElementContent.Element.DesiredSize));

                        Rect bounds = VisualTreeHelper.GetDescendantBounds(graphicLayerElementContent.Element);

                        // An element with nothing visible falls back to a 1 by 1 box so the bitmap
                        // gets a non-zero size.
                        if (bounds.IsEmpty)
                            bounds = new Rect(new System.Windows.Size(1, 1));

                        const double scale = 96.0 / 30.72; /* 3.125 */
                        const double dpiX = 300.0;
                        const double dpiY = 300.0;

                        // Pixel size is the bounds times scale, truncated: a 100 by 40 box gives
                        // 312 by 125 pixels. As scale equals 300 / 96, that covers the bounds
                        // rectangle at the 300 dpi passed here.
                        renderTargetBitmap = new RenderTargetBitmap((int)(bounds.Width * scale), (int)(bounds.Height * scale), dpiX,
                            dpiY, PixelFormats.Pbgra32);

                        DrawingVisual drawingVisual = new DrawingVisual();

                        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                        {
                            var visualBrush = new VisualBrush(graphicLayerElementContent.Element);

                            // The brush maps the element's content onto a rectangle of the same
                            // size as its bounds, placed at the bitmap origin.
                            drawingContext.DrawRectangle(visualBrush, null, new Rect(new System.Windows.Point(), bounds.Size));
                        }

                        renderTargetBitmap.Render(drawingVisual);
                        renderTargetBitmap.Freeze();

                        PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                        using (var fileStream = File.Create(tempGraphicLayerImagePath))
                        {
                            pngEncoder.Save(fileStream);
                        }
                        break;
                }

                var relativePath = "/Resources/" + Path.GetFileName(tempGraphicLayerImagePath);
                var imageInfo = ImageHelper.GetImageInfo(tempGraphicLayerImagePath);
                imagesFiles.Add(imageInfo);

                // Converts pixels to 96-per-inch units, e.g. 312 pixels at 300 dpi gives 312 * 96
                // / 300 = 99.84.
                var width = imageInfo.Width * 96 / (imageInfo.HorizontalResolution);
                var height = imageInfo.Height * 96 / (imageInfo.VerticalResolution);
                // The scaled size is used only for alignment; the Path is drawn at the unscaled
                // size and the canvas transform applies Scale.
                var newHeight = height * graphicLayerElement.Scale.Y;
                var newWidth = width * graphicLayerElement.Scale.X;
                var offsetX = graphicLayerElement.OffsetX;
                var offsetY = graphicLayerElement.OffsetY;

                // Offsets count from the aligned edge: with page width 816, OffsetX 20 and scaled
                // width 100, Right gives 816 - 20 - 100 = 696 and Center gives 408 + 20 - 50 =
                // 378.
                switch (graphicLayerElement.HorizontalAlignment)
                {
                    case HorizontalAlignment.Right:
                        offsetX = pageWidth - offsetX - newWidth;
                        break;
                    case HorizontalAlignment.Center:
                        // Center adds the offset to the page middle, where the image's centre lands.
                        offsetX = pageWidth / 2 + offsetX - newWidth / 2;
                        break;
                    case HorizontalAlignment.Left:
                    case HorizontalAlignment.Stretch:
                    default:
                        break;
                }
                // Same rule vertically: page height 1056, OffsetY 10 and scaled height 200 give
                // 846 for Bottom and 528 + 10 - 100 = 438 for Center.
                switch (graphicLayerElement.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        offsetY = pageHeight - offsetY - newHeight;
                        break;
                    case VerticalAlignment.Center:
                        offsetY = pageHeight / 2 + offsetY - newHeight / 2;
                        break;
                    case VerticalAlignment.Top:
                    case VerticalAlignment.Stretch:
                    default:
                        break;
                }

                // Scale first, then translation to the offset; RotateAt turns the result by Angle
                // degrees about the offset, which is where the image's top-left corner lands, so
                // rotation pivots on that corner.
                System.Windows.Media.Matrix transformMatrix =
                    new System.Windows.Media.Matrix(graphicLayerElement.Scale.X, 0, 0, graphicLayerElement.Scale.Y, offsetX,
                        offsetY);
                transformMatrix.RotateAt(graphicLayerElement.Angle, offsetX, offsetY);

                var newPathElement = new StringBuilder();

                newPathElement.AppendFormat(CultureInfo.InvariantCulture,
                    "<Canvas RenderTransform=\"{0}, {1}, {2}, {3}, {4}, {5}\">",
                    transformMatrix.M11, transformMatrix.M12, transformMatrix.M21, transformMatrix.M22, transformMatrix.OffsetX, transformMatrix.OffsetY, "graphicLayerElement" + graphicLayerElement.ElementId.ToString("N"));

                // The en-US culture keeps decimal points in the path data; the path is a width by
                // height rectangle filled by an ImageBrush whose viewbox and viewport both span
                // the whole image in absolute units.
                var newPathData = string.Format(new CultureInfo("en-US"), "<Path Data=\"F0 M 0, 0 L {0}, 0 {0}, {1} 0, {1}Z\">" +
                                                           "<Path.Fill>" +
                                                           "<ImageBrush ViewportUnits=\"Absolute\" TileMode=\"None\" ViewboxUnits=\"Absolute\" Viewbox=\"0,0,{0},{1}\" Viewport=\"0,0,{0},{1}\" ImageSource=\"{2}\" />" +
                                                           "</Path.Fill>" +
                                                           "</Path>", width,
                    height,
                    relativePath);

                newPathElement.Append(newPathData);
                newPathElement.Append("</Canvas>");

                listOfLayerElements.Add(newPathElement.ToString());
            }

            return listOfLayerElements;
        }

        /// <summary>
        /// Maps a zero-based page index across the fixed documents in order: with documents of 3
        /// and 5 pages, index 4 skips the first document, becomes index 1 and returns the second
        /// page of the second document. Returns null when the index runs past the last document.
        /// </summary>
        private static PackagePart GetSourcePagePart(Package sourcePackage, int pageNumber)
        {
            var pages = sourcePackage.GetPages();
            if (pageNumber > pages.Count)
                throw new Exception($"Page {pageNumber + 1} not found");

            var docParts = sourcePackage.GetParts().Where(sourcePart => sourcePart.ContentType == FixedDocumentContentType).ToList();
            for (var docCounter = 0; docCounter < docParts.Count; docCounter++)
            {
                var docPart = docParts[docCounter];
                if (docPart == null)
                    continue;

                using (var sourceReader = docPart.GetStream())
                {
                    var xmlSource = XElement.Load(sourceReader);
                    var xmlns = xmlSource.GetDefaultNamespace();
                    var pageContents = xmlSource.Descendants(xmlns + "PageContent").ToList();

                    if (pageNumber >= pageContents.Count)
                    {
                        pageNumber = pageNumber - pageContents.Count;
                        continue;
                    }

                    var pageToRotate = pageContents.ElementAtOrDefault(pageNumber);
                    if (pageToRotate == null)
                        throw new Exception($"Page {pageNumber + 1} not found");

                    var pageToRotateName = pageToRotate.Attribute("Source").Value;

                    // The page's Source is resolved against its fixed document, so several documents
                    // whose pages share a file name resolve to the page of the current document.
                    var pageUri = PackUriHelper.ResolvePartUri(docPart.Uri, new Uri(pageToRotateName, UriKind.Relative));
                    var sourcePagePart = pages.FirstOrDefault(p => PackUriHelper.ComparePartUri(p.Uri, pageUri) == 0);

                    if (sourcePagePart == null)
                        throw new Exception($"Page {pageNumber + 1} not found");

                    return sourcePagePart;
                }

            }

            return null;
        }




        #region Label Drawing 

        /// <summary>
        /// Builds a label from the block's own settings and renders it against a 0 by 0 page, so
        /// alignment is computed as if the page had no width or height.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GenerateGlyphsFromTextBlock(TextBlock textBlock)
        {
            var textLabel = BarcodeLabelsDrawer.GeTextLabelFromTextBlock(textBlock);

            return GenerateGlyphsFromTextLabel(textLabel, textBlock, 0, 0);
        }

        /// <summary>
        /// Renders the text block into a temporary one-page package of the given size, then builds
        /// markup from an aligned, rotated Canvas opening tag followed by every Glyphs element of
        /// that page. Returns the markup, the font part's URI, an in-memory copy of the font and
        /// page index 0, or null when the temporary page has no font part.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GenerateGlyphsFromTextLabel(TextLabel textLabel, TextBlock textBlock, double pageWidth, double pageHeight)
        {
            // Canvas positions are reset to the corner so the glyphs come out at the origin;
            // placement on the real page comes from the wrapping canvas transform.
            Canvas.SetTop(textBlock, 0);
            Canvas.SetLeft(textBlock, 0);
            Canvas.SetRight(textBlock, Double.NaN);
            Canvas.SetBottom(textBlock, Double.NaN);

            //remake a copy of existing textblock
            StringBuilder textBlockXaml = new StringBuilder();
            XmlWriter xmlWriter = XmlWriter.Create(textBlockXaml, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment });
            GenerateAlignedAndRotatedCanvas(xmlWriter, textLabel, textBlock, pageWidth, pageHeight);

            using (var textblocksPackage = WriteToEmptyXpsPackage(new List<TextBlock> { textBlock }, pageWidth, pageHeight))
            {
                var textBlockPackagePart =
                    textblocksPackage.GetParts().FirstOrDefault(p => p.ContentType == FixedPageContentType);

                var fontPackagePart = textblocksPackage.GetParts().FirstOrDefault(p => p.ContentType == OpentypeFontContentType);

                if (fontPackagePart != null)
                {
                    //create a memory copy of the font stream, because PackagePart stream will be disposed after closing the package
                    var fontStream = IoUtils.CreateMemoryStream(fontPackagePart.GetStream());
                    using (var textBlockPackagePartStream = XmlReader.Create(textBlockPackagePart.GetStream()))
                    {
                        while (textBlockPackagePartStream.Read())
                        {
                            // ReadOuterXml moves the reader past the element, so this inner loop
                            // copies consecutive Glyphs siblings until another node is reached.
                            while (textBlockPackagePartStream.Name.Equals(GlyphsElementName))
                            {
                                xmlWriter.WriteRaw(textBlockPackagePartStream.ReadOuterXml());
                            }
                        }

                        // Closes the Canvas opened by GenerateAlignedAndRotatedCanvas; closing the
                        // writer flushes the markup into the builder before it is read.
                        xmlWriter.WriteRaw("</Canvas>");
                        xmlWriter.Close();

                        return new Tuple<string, Uri, Stream, int>(textBlockXaml.ToString(), fontPackagePart.Uri, fontStream, 0);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Computes the label's top-left position on the page and writes only an opening Canvas tag
        /// whose RenderTransform translates there and rotates by the label's angle; the caller
        /// writes the closing tag. An explicit Width or Height on the block wins over the measured
        /// size.
        /// </summary>
        private static void GenerateAlignedAndRotatedCanvas(XmlWriter xmlWriter, TextLabel textLabel, TextBlock textBlock, double pageWidth, double pageHeight)
        {
            double newLeft = 0.0, newTop = 0.0;

            var textMeasureSize =
                BarcodeLabelsDrawer.MeasureTextblock(textBlock, textBlock.Text);
            var textBlockWidth = double.IsNaN(textBlock.Width) ? textMeasureSize.Width : textBlock.Width;
            var textBlockHeight = double.IsNaN(textBlock.Height) ? textMeasureSize.Height : textBlock.Height;

            Size textBlockSize = new Size(textBlockWidth, textBlockHeight);

            // Center example: page width 800, block width 200 and LeftValue 10 give (800 - 200) /
            // 2 + 10 = 310; Right with RightValue 20 gives 800 - 20 - 200 = 580. Stretch leaves 0.
            switch (textLabel.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    double leftValue;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.LeftValue, out leftValue);
                    newLeft = leftValue;
                    Canvas.SetLeft(textBlock, 0);
                    break;
                case HorizontalAlignment.Center:
                    double centerLeft;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.LeftValue, out centerLeft);
                    newLeft = (pageWidth - textBlockWidth) / 2.0 + centerLeft;
                    Canvas.SetLeft(textBlock, 0);
                    break;
                case HorizontalAlignment.Right:
                    double rightValue;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.RightValue, out rightValue);
                    Canvas.SetRight(textBlock, rightValue);
                    newLeft = pageWidth - rightValue - textBlockWidth;
                    break;
                case HorizontalAlignment.Stretch:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Top uses TopValue directly, Center offsets from the middle by TopValue, and Bottom
            // measures up from the bottom edge by BottomValue and the block height.
            switch (textLabel.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    double topValue;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.TopValue, out topValue);
                    newTop = topValue;
                    Canvas.SetTop(textBlock, 0);
                    break;
                case VerticalAlignment.Center:
                    double centerTopValue;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.TopValue, out centerTopValue);
                    newTop = (pageHeight - textBlockHeight) / 2.0 + centerTopValue;
                    Canvas.SetTop(textBlock, 0);
                    break;
                case VerticalAlignment.Bottom:
                    double bottomValue;
                    CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.BottomValue, out bottomValue);
                    Canvas.SetBottom(textBlock, bottomValue);
                    newTop = pageHeight - bottomValue - textBlockHeight;
                    break;
                case VerticalAlignment.Stretch:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The position passes through the negative-point correction and then the X and Y
            // checks against block size, page size and angle; the Y check already sees the checked
            // X.
            if (textLabel.KeepWithinPageBounds)
            {
                var negativeCorrection = BarcodeLabelsDrawer.CorrectNegativePoint(newLeft, newTop);
                newLeft = negativeCorrection.X;
                newTop = negativeCorrection.Y;

                newLeft = CheckCoordinatesForAdorners.CheckX(newLeft, newTop, textBlockSize,
                    new Size(pageWidth, pageHeight), textLabel.Angle);

                newTop = CheckCoordinatesForAdorners.CheckY(newLeft, newTop, textBlockSize, new Size(pageWidth, pageHeight)
                    , textLabel.Angle);
            }

            // Rotation pivots on the label's top-left corner, so a label at (310, 40) with angle
            // 90 stays anchored at (310, 40) and turns around that point.
            var matrix = new System.Windows.Media.Matrix(1, 0, 0, 1, newLeft, newTop);
            matrix.RotateAt(textLabel.Angle, matrix.OffsetX, matrix.OffsetY);
            xmlWriter.WriteRaw(string.Format(CultureInfo.InvariantCulture,
                "<Canvas RenderTransform=\"{0}, {1}, {2}, {3}, {4}, {5}\">", matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY));
        }

        public Size GetFirstPageSizeFromXps(Stream docStream)
        {
            return GetFirstPageSizeS(docStream);
        }

        /// <summary>
        /// Returns Size.Empty for Stream.Null; otherwise the invariant-culture Width and Height of
        /// page index 0, with a missing attribute left at 0.
        /// </summary>
        public static Size GetFirstPageSizeS(Stream docStream)
        {
            if (docStream == Stream.Null)
                return Size.Empty;

            Size productFirstPageSize = new System.Windows.Size(0, 0);
            using (var xpsPackage = Package.Open(docStream))
            {
                var sourcePagePart = GetSourcePagePart(xpsPackage, 0);
                using (var sourcePartStream = XmlReader.Create(sourcePagePart.GetStream()))
                {
                    while (sourcePartStream.Read())
                    {
                        // Only the first FixedPage node is read; the loop stops there.
                        if (!sourcePartStream.Name.Equals("FixedPage"))
                            continue;

                        var widthStr = sourcePartStream.GetAttribute("Width");
                        if (widthStr != null && sourcePartStream.NodeType == XmlNodeType.Element)
                            productFirstPageSize.Width = double.Parse(widthStr, CultureInfo.InvariantCulture);

                        var heightStr = sourcePartStream.GetAttribute("Height");
                        if (heightStr != null && sourcePartStream.NodeType == XmlNodeType.Element)
                            productFirstPageSize.Height = double.Parse(heightStr, CultureInfo.InvariantCulture);

                        break;
                    }
                }
            }

            return productFirstPageSize;
        }

        /// <summary>
        /// Reads size the same way as GetFirstPageSizeS, for any zero-based page index resolved by
        /// GetSourcePagePart.
        /// </summary>
        public static Size GetPageSize(Stream docStream, int pageNumber)
        {
            if (docStream == Stream.Null)
                return Size.Empty;

            Size productFirstPageSize = new System.Windows.Size(0, 0);
            using (var xpsPackage = Package.Open(docStream))
            {
                var sourcePagePart = GetSourcePagePart(xpsPackage, pageNumber);
                using (var sourcePartStream = XmlReader.Create(sourcePagePart.GetStream()))
                {
                    while (sourcePartStream.Read())
                    {
                        if (!sourcePartStream.Name.Equals("FixedPage"))
                            continue;

                        var widthStr = sourcePartStream.GetAttribute("Width");
                        if (widthStr != null && sourcePartStream.NodeType == XmlNodeType.Element)
                            productFirstPageSize.Width = double.Parse(widthStr, CultureInfo.InvariantCulture);

                        var heightStr = sourcePartStream.GetAttribute("Height");
                        if (heightStr != null && sourcePartStream.NodeType == XmlNodeType.Element)
                            productFirstPageSize.Height = double.Parse(heightStr, CultureInfo.InvariantCulture);
                        break;
                    }
                }
            }

            return productFirstPageSize;
        }

        public List<Size> GetPagesSizes(Stream docStream)
        {
            return GetPageSizes(docStream);
        }

        /// <summary>
        /// Collects a size for each PageContent of each fixed document in package order; entries
        /// whose page part cannot be resolved are skipped, so the list can then be shorter than the
        /// page count and later indexes shift.
        /// </summary>
        public static List<Size> GetPageSizes(Stream docStream)
        {
            if (docStream == Stream.Null)
                return new List<Size>();

            var pagesSizes = new List<Size>();

            using (var sourcePackage = Package.Open(docStream))
            {
                var pages = sourcePackage.GetPages();

                var docParts = sourcePackage.GetParts().Where(sourcePart => sourcePart.ContentType == FixedDocumentContentType).ToList();

                foreach (var docPart in docParts)
                {
                    if (docPart == null)
                        continue;

                    using (var sourceReader = XmlReader.Create(docPart.GetStream()))
                    {
                        var xmlSource = XElement.Load(sourceReader);
                        var xmlns = xmlSource.GetDefaultNamespace();
                        var pageContents = xmlSource.Descendants(xmlns + "PageContent").ToList();

                        foreach (var pageContent in pageContents)
                        {
                            string pageSourceName = pageContent.Attribute("Source").Value;

                            var pageUri = PackUriHelper.ResolvePartUri(docPart.Uri, new Uri(pageSourceName, UriKind.Relative));
                            var sourcePagePart = pages.FirstOrDefault(p => PackUriHelper.ComparePartUri(p.Uri, pageUri) == 0);
                            if (sourcePagePart == null)
                                continue;

                            Size productFirstPageSize = new System.Windows.Size(0, 0);

                            using (var sourcePageReader = XmlReader.Create(sourcePagePart.GetStream()))
                            {
                                while (sourcePageReader.Read())
                                {
                                    if (!sourcePageReader.Name.Equals("FixedPage"))
                                        continue;

                                    var widthStr = sourcePageReader.GetAttribute("Width");
                                    if (widthStr != null && sourcePageReader.NodeType == XmlNodeType.Element)
                                        productFirstPageSize.Width = double.Parse(widthStr, CultureInfo.InvariantCulture);

                                    var heightStr = sourcePageReader.GetAttribute("Height");
                                    if (heightStr != null && sourcePageReader.NodeType == XmlNodeType.Element)
                                        productFirstPageSize.Height = double.Parse(heightStr, CultureInfo.InvariantCulture);
                                    break;
                                }
                            }

                            pagesSizes.Add(productFirstPageSize);

                        }

                    }

                }
            }

            return pagesSizes;
        }

        /// <summary>
        /// Creates a font part at the given URI, copies the stream into it and disposes the stream,
        /// so each label's font stream can be stored only once.
        /// </summary>
        private static PackagePart AddFontResourceToPackage(Package resultPackage, Uri fontUri, Stream fontStream)
        {
            var partResource = resultPackage.CreatePart(PackUriHelper.CreatePartUri(fontUri), OpentypeFontContentType);
            if (partResource == null) return null;
            using (var stm = partResource.GetStream())
            {
                using (fontStream)
                {
                    fontStream.CopyTo(stm);
                }
            }
            return partResource;
        }

        /// <summary>
        /// Returns an empty string for no labels; otherwise concatenates the label markup inside
        /// one Canvas named textBlockCanvasName with an identity transform.
        /// </summary>
        private static string GetLabelsInCanvas(List<Tuple<string, Uri, Stream, int>> textLabels, string textBlockCanvasName)
        {
            if (textLabels == null || textLabels.Count == 0) return "";
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(CultureInfo.InvariantCulture,
                "<Canvas Name=\"{0}\" RenderTransform=\"1, 0, 0, 1, 0, 0\">",
                textBlockCanvasName);
            foreach (Tuple<string, Uri, Stream, int> label in textLabels)
            {
                stringBuilder.Append(label.Item1);
            }
            stringBuilder.Append("</Canvas>");
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Bakes the barcode's angle into its RenderTransform, rotating about its translation
        /// point. The result is passed back as a new tuple with the same page index.
        /// </summary>
        private static void RotateBarcodeOnPage(ref Tuple<Tuple<string, Uri, Stream, int>, HorizontalAlignment, VerticalAlignment, double> barcode)
        {
            if (barcode == null || barcode.Item1 == null)
                return;

            var barcodeXml = XElement.Parse(barcode.Item1.Item1);

            var barcodeTransform = barcodeXml.Attribute("RenderTransform");
            // RenderTransform must hold exactly six comma-separated invariant numbers, such as
            // 1,0,0,1,10,20, which become the matrix.
            string[] args = barcodeTransform.Value.Split(',');
            var matrixValues = args.Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();

            System.Windows.Media.Matrix barcodeMatrix = new System.Windows.Media.Matrix(matrixValues[0], matrixValues[1], matrixValues[2], matrixValues[3], matrixValues[4], matrixValues[5]);
            // Rotating about the existing offsets keeps the translation: for 1,0,0,1,10,20 and 90
            // degrees the linear part turns while the offset stays 10,20.
            barcodeMatrix.RotateAt(barcode.Item4, matrixValues[4], matrixValues[5]);
            barcodeTransform.SetValue(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", barcodeMatrix.M11, barcodeMatrix.M12, barcodeMatrix.M21, barcodeMatrix.M22, barcodeMatrix.OffsetX, barcodeMatrix.OffsetY));

            // Tuples are immutable, so new outer and inner tuples are built with the rotated XML
            // and the original font, page, alignments and angle.
            barcode = new Tuple<Tuple<string, Uri, Stream, int>, HorizontalAlignment, VerticalAlignment, double>(new Tuple<string, Uri, Stream, int>(barcodeXml.ToString(), barcode.Item1.Item2, barcode.Item1.Item3, barcode.Item1.Item4), barcode.Item2, barcode.Item3, barcode.Item4);

        }

        /// <summary>
        /// Creates a blank page of the given size, loads it to get the layout size, and writes a
        /// canvas holding the text blocks into a new in-memory package through XpsDocumentWriter.
        /// The returned package stays open over its memory stream; the caller disposes it.
        /// </summary>
        private static Package WriteToEmptyXpsPackage(IEnumerable<TextBlock> textBlocks, double pageWidth, double pageHeight)
        {
            using (var emptyXpsStream = GetEmptyXps(pageWidth, pageHeight))
            using (var dstDocPackage = Package.Open(emptyXpsStream, FileMode.Open, FileAccess.ReadWrite))
                return
                    dstDocPackage.WithRegistered(CompressionOption.Normal,
                        sourceDocument =>
                        {
                            var sourceReader = sourceDocument.FixedDocumentSequenceReader;
                            var resultStream = new MemoryStream();
                            var resultPackage = Package.Open(resultStream, FileMode.Create, FileAccess.ReadWrite);

                            return resultPackage.WithRegistered(CompressionOption.Normal, resultDoc =>
                            {
                                var xpsDocumentWriter = XpsDocument.CreateXpsDocumentWriter(resultDoc);
                                //only the first fixed document and first page in it are relevant
                                var sourceFixedDocReader = sourceReader.FixedDocuments.FirstOrDefault();
                                var sourcePageReader = sourceFixedDocReader.FixedPages.FirstOrDefault();

                                var document = new PageContent();
                                ((System.Windows.Markup.IUriContext)document).BaseUri =
                                    PackUriHelper.Create(sourceDocument.Uri, sourceFixedDocReader.Uri);
                                document.Source = PackUriHelper.GetRelativeUri(sourceFixedDocReader.Uri,
                                    sourcePageReader.Uri);

                                // The blank page's Width and Height become the layout size for the
                                // canvas and every text block.
                                var page = document.GetPageRoot(false);

                                var size = new System.Windows.Size(page.Width, page.Height);
                                page.Measure(size);
                                page.Arrange(new Rect(new System.Windows.Point(), size));
                                page.UpdateLayout();

                                var canvas = new Canvas();
                                foreach (var textBlock in textBlocks)
                                {
                                    canvas.Children.Add(textBlock);
                                    textBlock.Measure(size);
                                }
                                canvas.Measure(size);
                                var canvasRect = new Rect(new System.Windows.Point(), size);

                                canvas.Arrange(canvasRect);
                                canvas.UpdateLayout();

                                xpsDocumentWriter.Write(canvas);
                                // Clearing detaches the text blocks from this canvas; a WPF
                                // element can have only one parent, so this lets the same blocks
                                // be added to another panel later.
                                canvas.Children.Clear();

                                return resultPackage;
                            });
                        });
        }

        /// <summary>
        /// Builds a package with one document sequence, one fixed document and one empty fixed page
        /// whose size is written with en-US formatting. Writers commit innermost first, page then
        /// document then sequence, and the stream is rewound for reading.
        /// </summary>
        private static MemoryStream GetEmptyXps(double pageWidth, double pageHeight)
        {
            var resultStream = new MemoryStream();
            using (var resultPackage = Package.Open(resultStream, FileMode.Create, FileAccess.ReadWrite))
            {
                resultPackage.WithRegistered(resultDoc =>
                {
                    var writer = resultDoc.AddFixedDocumentSequence();
                    var docWriter = writer.AddFixedDocument();
                    var pageWriter = docWriter.AddFixedPage();
                    string fixedPageString = string.Format(new CultureInfo("en-US"),
                        @"<FixedPage xmlns=""{0}"" xmlns:x=""{1}"" xml:lang=""und"" Width=""{2}"" Height=""{3}"">
                            <FixedPage.Resources>    
                            </FixedPage.Resources> 
                        </FixedPage>",
                        "http://schemas.microsoft.com/xps/2005/06",
                        "http://schemas.microsoft.com/xps/2005/06/resourcedictionary-key",
                        pageWidth, pageHeight);
                    var xmlWriter = pageWriter.XmlWriter;
                    xmlWriter.WriteRaw(fixedPageString);
                    pageWriter.Commit();
                    docWriter.Commit();
                    writer.Commit();
                });
            }
            resultStream.Position = 0;
            return resultStream;
        }

        /// <summary>
        /// Keeps only child elements whose Floating attribute is not true.
        /// </summary>
        public static String GetConstantTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, true);
        }

        /// <summary>
        /// Keeps only child elements marked Floating as true.
        /// </summary>
        public static string GetFloatingTextLabel(string xmlString)
        {
            return GetFilteredTextLabel(xmlString, false);
        }

        /// <summary>
        /// Removes the children matching the floating filter from the root; returns the input for
        /// null or empty, and null when no children remain.
        /// </summary>
        private static string GetFilteredTextLabel(string xmlString, bool removeFloating)
        {
            if (string.IsNullOrEmpty(xmlString)) return xmlString;
            XElement elements = XElement.Parse(xmlString);
            elements.Elements().Where(Predicate(removeFloating)).Remove();
            return !elements.Elements().Any() ? null : elements.ToString();
        }

        /// <summary>
        /// Returns the element's XML when its own Floating flag equals isFloating, else null; a
        /// missing flag counts as false, so an unmarked barcode is constant.
        /// </summary>
        private static string GetFilteredBarcode(string xmlString, bool isFloating)
        {
            if (string.IsNullOrEmpty(xmlString)) return xmlString;
            var element = XElement.Parse(xmlString);
            return Predicate(isFloating).Invoke(element) ? element.ToString() : null;
        }

        public static string GetConstantBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, false);
        }

        public static string GetFloatingBarcode(string xmlString)
        {
            return GetFilteredBarcode(xmlString, true);
        }

        /// <summary>
        /// Builds a dictionary limited to the requested names. A missing or null value becomes an
        /// empty string when canBeEmpty is set and is dropped otherwise, so names A and B with only
        /// A set and canBeEmpty false give just A.
        /// </summary>
        public static Dictionary<string, object> GetAttributesValues(List<string> attributesNames, Dictionary<string, object> attributesValues, bool canBeEmpty)
        {
            var attributesValuesWrapper = new Dictionary<string, object>();
            if (attributesNames == null)
                return attributesValuesWrapper;

            foreach (string attributesName in attributesNames)
            {
                object valueObject = null;
                if (attributesValues != null)
                    attributesValues.TryGetValue(attributesName, out valueObject);

                if (valueObject == null)
                {
                    if (canBeEmpty)
                        valueObject = string.Empty;
                    else continue;
                }

                attributesValuesWrapper[attributesName] = valueObject;
            }
            return attributesValuesWrapper;
        }

        /// <summary>
        /// Reads Floating as a nullable bool, so an absent attribute is false; a value that is not
        /// a valid boolean makes the cast throw.
        /// </summary>
        private static Func<XElement, bool> Predicate(bool isFloating)
        {
            return e => ((bool?)e.Attribute("Floating")).GetValueOrDefault() == isFloating;
        }
        #endregion
        #endregion
    }
}
