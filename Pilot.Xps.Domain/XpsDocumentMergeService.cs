/*
 * Builds one XPS file from a document's stored parts. A part loader downloads the XPS body and
 * each side part from the document's current file snapshot, and each part is written in turn into
 * one in-memory package stream: signature definitions and signatures, then annotations and their
 * messages, then graphic layer elements, and finally text labels and a barcode. The last step
 * returns the stream whose bytes are the result. Whether any signatures were downloaded decides
 * which elements are embedded in page content and which stay floating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Annotations;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Domain.Annotations;
using Pilot.Xps.Domain.Context;
using Pilot.Xps.Domain.GraphicLayer;
using Pilot.Xps.Domain.IO;
using Pilot.Xps.Domain.Labels;
using Pilot.Xps.Domain.Render;
using Pilot.Xps.Domain.Signatures;
using Pilot.Xps.Domain.Tools;

namespace Pilot.Xps.Domain
{
    public class XpsDocumentMergeService : IXpsDocumentMergeService
    {
        /// <summary>
        /// Handed to every XpsPartLoader created here; it performs the downloads by file id and
        /// size.
        /// </summary>
        private readonly IFileLoader _fileLoader;

        public XpsDocumentMergeService(IFileLoader fileLoader)
        {
            _fileLoader = fileLoader;
        }

        /// <summary>
        /// The work runs through ThreadExtensions.RunInStaThread, and the lambda stores its output
        /// in the captured result; the empty array is returned only when the lambda never assigns
        /// it.
        /// </summary>
        public byte[] MergeDocument(INObject document, INType type)
        {
            var result = new byte[0];

            ThreadExtensions.RunInStaThread(() =>
            {
                // The snapshot's file list is materialized once and shared by every download
                // below.
                var partLoader = new XpsPartLoader(document.ActualFileSnapshot.Files.ToList(), _fileLoader);

                var xpsBody = partLoader.DownloadXpsBody();              
                // If the snapshot has no XPS-like file, DownloadXpsBody returns null and the
                // MemoryStream constructor throws. docStream is the one stream every merge step
                // below writes into.
                using (var memoryStream = new MemoryStream(xpsBody))
                using (var docStream = IoUtils.CreateMemoryStream(memoryStream))
                {
                    // Definitions come from file metadata through the out parameter and are merged
                    // before the signature contents.
                    var signatures = partLoader.DownloadSignatures(out var signatureDefinitions);
                    MergeSignatureDefinitions(signatureDefinitions, docStream);
                    MergeSignatures(signatures, docStream);

                    var annotations = partLoader.DownloadAnnotations();
                    MergeAnnotations(annotations, docStream);
                    var annotationMessages = partLoader.DownloadAnnotationsMessages();
                    MergeAnnotationsMessages(annotationMessages, docStream);

                    var graphicLayerElements = partLoader.DownloadGraphicLayerElements();
                    // signatures.Any() is true when at least one signature file was downloaded; it
                    // then blocks embedded graphic elements, and the same flag steers labels and
                    // barcode below.
                    MergeGraphicLayerElements(graphicLayerElements, docStream, signatures.Any());

                    var textLabels = partLoader.DownloadTextLabels();
                    var barcode = partLoader.DownloadBarcode();
                    // Unlike the earlier steps, this one returns a new stream rather than only
                    // writing into docStream.
                    var resultStream = MergeLabelsAndBarcode(textLabels, barcode, signatures.Any(), document, type, docStream);

                    result = resultStream.ReadFully(); 
                }
            });
            return result;
        }

        private void MergeSignatures(IList<DigitalSignature> signatures, Stream inStream)
        {
            if (signatures == null || signatures.Count <= 0)
                return;
            XpsSignatureHelper.MergeDigitalSignatures(signatures, inStream);
        }

        private void MergeSignatureDefinitions(IList<XpsSignatureDefinition> signatureDefinitions, Stream inStream)
        {
            if (signatureDefinitions == null || signatureDefinitions.Count <= 0)
                return;
            XpsSignatureHelper.AddDefinitions(signatureDefinitions, inStream);
        }

        private static void MergeAnnotations(IList<Annotation> annotations, Stream inStream)
        {
            if (annotations == null || annotations.Count <= 0)
                return;
            // Disposing the read-write package at the end of the using block writes the added
            // annotations back into the stream.
            using (var package = Package.Open(inStream, FileMode.Open, FileAccess.ReadWrite))
            using (var store = new AnnotationsStore(package))
            {
                // The filter is lazy, so each annotation is checked against the store just before
                // it would be added; ones the store already returns are skipped.
                var newAnnotations = annotations.Where(annotation => store.GetAnnotation(annotation) == null);
                foreach (var annotation in newAnnotations)
                {
                    store.AddAnnotation(annotation);
                }
            }
        }

        private void MergeAnnotationsMessages(AnnotationMessages annotationMessages, Stream inStream)
        {
            // There is no null check: the part loader always returns an object with a list,
            // possibly empty.
            if (annotationMessages.Messages.Count <= 0)
                return;
            using (var package = Package.Open(inStream, FileMode.Open, FileAccess.ReadWrite))
            using (var messagesStream = XpsTools.GetAnnotationMessagesStreamInPackage(package, true))
            {
                annotationMessages.Serialize(messagesStream);
            }
        }

        /// <summary>
        /// Floating elements are always written; embedded ones are injected only when there are no
        /// signatures and are otherwise not written. Example: two floating and one embedded element
        /// on a signed document write only the two floating ones.
        /// </summary>
        private void MergeGraphicLayerElements(IList<GraphicLayerElement> graphicLayerElements, Stream inStream, bool hasSignatures)
        {
            var floatingElements = graphicLayerElements.Where(l => l.IsFloating).ToList();
            var embeddedElements = graphicLayerElements.Where(l => !l.IsFloating).ToList();

            if (floatingElements.Any())
            {
                var floatingElementsReaderWriter = new FloatingElementsReaderWriter();
                floatingElementsReaderWriter.WriteGraphicLayer(inStream, floatingElements);
            }

            if (embeddedElements.Any() && !hasSignatures)
            {
                var writer = new XpsWriter();
                using (var graphicsStream = writer.InjectGraphicLayerElements(inStream, embeddedElements))
                {
                    // The injected content comes back as a separate stream and is copied into
                    // inStream so later steps see it.
                    IoUtils.CopyStream(graphicsStream, inStream);
                }
            }
        }

        private Stream MergeLabelsAndBarcode(string textLabels, string barcode, bool hasSignatures, INObject document, INType type, Stream inStream)
        {
            var attributes = document.Attributes.ToDictionary(o => o.Key, o => o.Value.Value);

            var floatingElementsReaderWriter = new FloatingElementsReaderWriter();
            // Every call here passes InjectFloatingRelatable, so the result rests only on
            // hasSignatures: with signatures the whole configuration is written floating and
            // nothing is embedded; without, the XpsWriter filters split each configuration into
            // its floating and constant parts.
            var floatingLabels = GetFloatingElements(textLabels, hasSignatures, GraphicLayerOption.InjectFloatingRelatable, XpsWriter.GetFloatingTextLabel);
            floatingElementsReaderWriter.WriteLabel(inStream, floatingLabels, attributes);
            var floatingBarcode = GetFloatingElements(barcode, hasSignatures, GraphicLayerOption.InjectFloatingRelatable, XpsWriter.GetFloatingBarcode);
            floatingElementsReaderWriter.WriteBarcode(inStream, floatingBarcode, attributes);

            var embeddedLabels = GetEmbeddedElements(textLabels, hasSignatures, GraphicLayerOption.InjectFloatingRelatable, XpsWriter.GetConstantTextLabel);
            var embeddedBarcode = GetEmbeddedElements(barcode, hasSignatures, GraphicLayerOption.InjectFloatingRelatable, XpsWriter.GetConstantBarcode);

            // Only the type's non-service attribute names reach the merger.
            var attributeNames = type.Attributes.Where(a => !a.IsService).Select(a => a.Name).ToList();

            return InjectBarcodeAndTextLabels(inStream, embeddedLabels, embeddedBarcode, attributes, attributeNames);
        }

        private Stream InjectBarcodeAndTextLabels(Stream docStream, string textLabelConfiguration, string barcodeConfiguration, Dictionary<string, object> attributes, List<string> attributeNames)
        {
            var xpsWriter = new XpsWriter();
            var barcodeCreator = new BarcodeCreator();
            var barcodeAndTextLabelsMerger = new BarcodeLabelsMerger(xpsWriter, barcodeCreator);
            return barcodeAndTextLabelsMerger.Merge(docStream, textLabelConfiguration, barcodeConfiguration, attributes, attributeNames);
        }

        /// <summary>
        /// Check order: LoseGraphicLayers keeps nothing; where FloatingUnrelatable holds,
        /// ForceInject keeps nothing and KeepAllAsFloating keeps all; a signed document keeps all;
        /// otherwise getFloating filters. default is null for strings.
        /// </summary>
        private T GetFloatingElements<T>(T elements, bool hasSignatures, GraphicLayerOption layerOption, Func<T, T> getFloating)
        {
            if (layerOption == GraphicLayerOption.LoseGraphicLayers)
            {
                return default;
            }

            if (layerOption.FloatingUnrelatable())
            {
                if (layerOption == GraphicLayerOption.ForceInject)
                {
                    return default;
                }

                if (layerOption == GraphicLayerOption.KeepAllAsFloating)
                {
                    return elements;
                }
            }
             
            if (hasSignatures)
            {
                return elements;
            }

            return getFloating(elements);
        }

        /// <summary>
        /// Mirror of GetFloatingElements: each case returning the whole input there returns default
        /// here and back, except LoseGraphicLayers, default in both, and the final filter case.
        /// </summary>
        private T GetEmbeddedElements<T>(T elements, bool hasSignatures, GraphicLayerOption layerOption, Func<T, T> getEmbedded)
        {
            if (layerOption == GraphicLayerOption.LoseGraphicLayers)
            {
                return default;
            }

            if (layerOption.FloatingUnrelatable())
            {
                if (layerOption == GraphicLayerOption.ForceInject)
                {
                    return elements;
                }

                if (layerOption == GraphicLayerOption.KeepAllAsFloating)
                {
                    return default;
                }
            }
             
            if (hasSignatures)
            {
                return default;
            }

            return getEmbedded(elements);
        }
    }
}
