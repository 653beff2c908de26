/*
 * Reads and writes auxiliary parts of an XPS package and builds barcode descriptions from XML
 * configuration. Relationship lookups hang off the first part with the fixed-document-sequence
 * content type, found by GetDocumentPart, while GetStreamInPackageAllowingMultipleFiles anchors
 * new parts on the first fixed page instead. GetBarcode reads attributes with fixed defaults and
 * turns embedded TextBlock and Path markup into WPF objects. GetDocumentPart and GetPagePart throw
 * InvalidOperationException when the package lacks the part they look for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using Pilot.Xps.Domain.Annotations;
using Pilot.Xps.Domain.Labels;

namespace Pilot.Xps.Domain
{
    internal class XpsTools
    {
        /// <summary>
        /// Gets annotation messages file
        /// </summary>
        /// <param name="package"></param>
        /// <param name="isCreateMode"></param>
        /// <returns></returns>
        public static Stream GetAnnotationMessagesStreamInPackage(Package package, bool isCreateMode)
        {
            // Calls GetStreamInPackage with fixed relationship type, part name and content type
            // values for the annotation messages part.
            return GetStreamInPackage(package, "urn:uuid:46AD7525-2E6C-4172-99CA-D2CC7F387BCD", "/AnnotationMessages.xml", "application/x-welletec.annotationmessages+xml", isCreateMode);
        }

        /// <summary>
        /// Gets file in the package
        /// </summary>
        /// <param name="package"></param>
        /// <param name="relsType"></param>
        /// <param name="dataFile"></param>
        /// <param name="isCreateMode"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static Stream GetStreamInPackage(Package package, string relsType, string dataFile, string contentType, bool isCreateMode)
        {
            // If several relationships of relsType exist, the loop keeps the last one enumerated.
            // Create mode truncates an existing part's stream, OpenOrCreate keeps its content;
            // with no relationship, only create mode adds and links a new part, otherwise null is
            // returned.
            var documentPart = GetDocumentPart(package);
            PackageRelationship relationship = null;
            var mode = isCreateMode ? FileMode.Create : FileMode.OpenOrCreate;

            foreach (var packageRelationship in documentPart.GetRelationshipsByType(relsType))
            {
                relationship = packageRelationship;
            }

            PackagePart part;
            if (relationship == null)
            {
                if (isCreateMode)
                {
                    // Package.CreatePart throws if a part with this name already exists without a
                    // relationship pointing to it.
                    part = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(dataFile, UriKind.Relative)), contentType);
                    if (part != null) documentPart.CreateRelationship(part.Uri, TargetMode.Internal, relsType);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                part = package.GetPart(relationship.TargetUri);
            }

            return part?.GetStream(mode);
        }

        /// <summary>
        /// Gets barcode
        /// </summary>
        /// <param name="barcodeConfiguration"></param>
        /// <returns></returns>
        public static BarcodeDescription GetBarcode(string barcodeConfiguration)
        {
            var customBarcodeParameters = TryParseXml(barcodeConfiguration);
            if (customBarcodeParameters == null) return null;
            var barcode = new BarcodeDescription();

            var angleConfig = customBarcodeParameters.Attribute("Angle");
            var angle = angleConfig?.Value ?? "0";
            barcode.Angle = Convert.ToDouble(angle, System.Globalization.CultureInfo.InvariantCulture);

            var pageRangeConfig = customBarcodeParameters.Attribute("PageRange");
            var pageRange = pageRangeConfig?.Value ?? "1";
            barcode.PageRange = pageRange;

            var scaleConfig = customBarcodeParameters.Attribute("Scale");
            var scale = scaleConfig?.Value ?? "0";
            barcode.Scale = Convert.ToDouble(scale, System.Globalization.CultureInfo.InvariantCulture);

            var verticalAlignConfig = customBarcodeParameters.Attribute("VerticalAlignment");
            var vertAlign = verticalAlignConfig?.Value ?? "";
            // An absent or unrecognised name leaves the default enum value, VerticalAlignment.Top
            // here and HorizontalAlignment.Left below.
            Enum.TryParse(vertAlign, out VerticalAlignment vertAlignment);
            barcode.VerticalAlignment = vertAlignment;

            var horAlignConfig = customBarcodeParameters.Attribute("HorizontalAlignment");
            var horAlign = horAlignConfig?.Value ?? "";
            Enum.TryParse(horAlign, out HorizontalAlignment horAlignment);
            barcode.HorizontalAlignment = horAlignment;

            var labelTextBlock = customBarcodeParameters.Elements("TextBlock").FirstOrDefault();
            if (labelTextBlock != null)
            {
                // Only the first TextBlock and first Path child are used. Assigning an empty Value
                // to a self-closing element makes it serialize with explicit start and end tags
                // before its markup is passed on.
                if (labelTextBlock.IsEmpty) labelTextBlock.Value = string.Empty;
                var textModel = new TextLabel(labelTextBlock.ToString());
                var textBlock = BarcodeLabelsDrawer.DrawTextBlock(textModel);
                barcode.TextBlock = textBlock;
            }

            var labelPath = customBarcodeParameters.Elements("Path").FirstOrDefault();
            if (labelPath != null)
            {
                if (labelPath.IsEmpty) labelPath.Value = string.Empty;
                // The path is null when its markup fails to load, yet the offsets are still read
                // from its Canvas.Left and Canvas.Top attributes, defaulting to "0".
                var path = ParsePathToObject(labelPath.ToString());
                barcode.Barcode = path;

                var barcodeOffsetXConfig = labelPath.Attribute("Canvas.Left");
                barcode.BarcodeOffsetX = barcodeOffsetXConfig != null ? barcodeOffsetXConfig.Value : "0";

                var barcodeOffsetYConfig = labelPath.Attribute("Canvas.Top");
                barcode.BarcodeOffsetY = barcodeOffsetYConfig != null ? barcodeOffsetYConfig.Value : "0";
            }

            var floatingConfig = customBarcodeParameters.Attribute("Floating");
            // A missing Floating attribute converts to a null bool? and so to false; a value that
            // is not a valid XML boolean throws FormatException.
            barcode.IsFloating = ((bool?)floatingConfig).GetValueOrDefault();

            return barcode;
        }



        /// <summary>
        /// Allow to write multiple files from the one document
        /// </summary>
        /// <param name="package"></param>
        /// <param name="relsType"></param>
        /// <param name="dataFile"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static Stream GetStreamInPackageAllowingMultipleFiles(Package package, string relsType, string dataFile, string contentType)
        {
            // Each call creates a new part linked from the first fixed page with relsType, so
            // several parts can share one relationship type; dataFile must be a name not yet in
            // the package, or CreatePart throws.
            var documentPart = GetPagePart(package);
            var newPart = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(dataFile, UriKind.Relative)), contentType);
            if (newPart != null) documentPart.CreateRelationship(newPart.Uri, TargetMode.Internal, relsType);
            return newPart.GetStream(FileMode.Create);
        }

        /// <summary>
        /// Remove the part from the package and remove its relationship
        /// </summary>
        /// <param name="package">Package</param>
        /// <param name="dataFile">File to remove</param>
        /// <param name="relsType">Relationship type linked with the file</param>
        public static void DeletePartAndRelationship(Package package, string dataFile, string relsType)
        {
            package.DeletePart(new Uri(dataFile, UriKind.Relative));

            // The part is deleted first, then only the first relationship of relsType on the
            // document part is removed, whatever target it points to.
            var documentPart = GetDocumentPart(package);
            var relationship = documentPart.GetRelationshipsByType(relsType).FirstOrDefault();
            if (relationship != null) documentPart.DeleteRelationship(relationship.Id);
        }

        internal static PackagePart GetDocumentPart(Package package)
        {
            // Its relationships carry the links to the data parts read, created and deleted above.
            var documentUri = package.GetParts()
                .Where(part => part.ContentType == AnnotationConstants.FIXED_DOCUMENT_SEQUENCE_CONTENT_TYPE)
                .Select(part => part.Uri)
                .FirstOrDefault();

            if (documentUri == default(Uri))
            {
                throw new InvalidOperationException("Invalid document file");
            }

            var documentPart = package.GetPart(documentUri);

            return documentPart;
        }

        internal static PackagePart GetPagePart(Package package)
        {
            var documentUri = package.GetParts()
                .Where(part => part.ContentType == "application/vnd.ms-package.xps-fixedpage+xml")
                .Select(part => part.Uri)
                .FirstOrDefault();

            if (documentUri == default(Uri))
            {
                throw new InvalidOperationException("Invalid document file");
            }

            var documentPart = package.GetPart(documentUri);

            return documentPart;
        }

        /// <summary>
        /// Every parse exception is swallowed, so malformed XML, null and empty input all return
        /// null.
        /// </summary>
        public static XElement TryParseXml(string xml)
        {
            try
            {
                return string.IsNullOrEmpty(xml) ? null : XElement.Parse(xml);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsDataFileExist(Package package, string relsType, string dataFile, string contentType)
        {
            var documentPart = GetDocumentPart(package);
            PackageRelationship relationship = null;

            // Reports only whether the document part has any relationship of relsType.
            foreach (var packageRelationship in documentPart.GetRelationshipsByType(relsType))
            {
                relationship = packageRelationship;
            }

            return relationship != null;
        }

        private static System.Windows.Shapes.Path ParsePathToObject(string textBlock)
        {
            if (string.IsNullOrEmpty(textBlock))
                return null;
            try
            {
                // Maps the empty prefix to the WPF presentation namespace so Path markup written
                // without an xmlns attribute still loads with XamlReader.
                var namespaceManager = new XmlNamespaceManager(new NameTable());
                namespaceManager.AddNamespace(string.Empty, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                var context = new XmlParserContext(null, namespaceManager, null, XmlSpace.None);
                var reader = XmlReader.Create(new StringReader(textBlock), null, context);
                // A root object that is not a Path gives null, as does any load failure caught
                // below.
                return XamlReader.Load(reader) as System.Windows.Shapes.Path;
            }
            catch
            {
                return null;
            }
        }
    }
}
