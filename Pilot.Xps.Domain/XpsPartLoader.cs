/*
 * Picks a document's stored parts out of a file list by name, downloads each through IFileLoader
 * by id and size, and turns the bytes into typed objects: the XPS body, digital signatures,
 * annotations, annotation messages, text label and barcode XML, and graphic layer elements with
 * their content. Signature definitions are built from signature metadata attached to the files and
 * need no download. Nothing is cached, so every call filters the list and downloads the matching
 * files again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Annotations;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Domain.Annotations;
using static Pilot.Xps.Domain.Annotations.AnnotationSerializers;
using Pilot.Xps.Domain.Context;
using Pilot.Xps.Domain.GraphicLayer;
using Pilot.Xps.Domain.Signatures;

namespace Pilot.Xps.Domain
{
    internal class XpsPartLoader : IXpsPartLoader
    {
        /// <summary>
        /// Enumerated afresh by every method; MergeDocument passes a materialized list.
        /// </summary>
        private readonly IEnumerable<INFile> _files;
        private readonly IFileLoader _fileLoader;
        
        public XpsPartLoader(IEnumerable<INFile> files, IFileLoader fileLoader)
        {
            _files = files;
            _fileLoader = fileLoader;
        }

        /// <summary>
        /// Only the first XPS-like file counts; null when there is none.
        /// </summary>
        public byte[] DownloadXpsBody()
        {
            var xps = _files.FirstOrDefault(f => f.Name.IsXpsAlike());
            if (xps == null) return null;

            var data = _fileLoader.Download(xps.Id, xps.Size);
            return data;
        }

        /// <summary>
        /// The out definitions are filled first, from metadata only; then each digital signature
        /// file is downloaded and deserialized in file-list order. No such files gives an empty
        /// list.
        /// </summary>
        public IList<DigitalSignature> DownloadSignatures(out IList<XpsSignatureDefinition> signatureDefinitions)
        {
            signatureDefinitions = DownloadSignatureDefinitions();
            var signatures = new List<DigitalSignature>();
            var signaturesFiles = _files.Where(file => file.Name.IsDigitalSignatureFile());
            foreach (var file in signaturesFiles)
            {
                var data = _fileLoader.Download(file.Id, file.Size);
                using (var stream = new MemoryStream(data))
                {
                    var digitalSignature = DigitalSignatureSerializer.Deserialize(stream);
                    signatures.Add(digitalSignature);
                }
            }
            return signatures;
        }

        /// <summary>
        /// When a supported document file exists, signatures are gathered from every entry sharing
        /// its Id, otherwise from all files. Only non-additional ones are converted: three
        /// signatures with one marked additional yield two definitions.
        /// </summary>
        public IList<XpsSignatureDefinition> DownloadSignatureDefinitions()
        {
            var definitions = new List<XpsSignatureDefinition>();
            var documentFile =  _files.FirstOrDefault(f => f.Name.IsSupportedDocument());
            var signatures = documentFile != null
                ? _files.Where(f => f.Id == documentFile.Id).SelectMany(f => f.Signatures).ToList()
                : _files.SelectMany(f => f.Signatures).ToList();
            var signatureDefinitions = signatures.Where(s => !s.IsAdditional).Select(d => d.ToXpsSignatureDefinition());
            definitions.AddRange(signatureDefinitions);
            return definitions;
        }

        /// <summary>
        /// Same file selection as DownloadSignatureDefinitions, but keeps only additional
        /// signatures and returns them unconverted.
        /// </summary>
        public IList<INSignature> GetAdditionalDefinitions()
        {
            var definitions = new List<INSignature>();
            var documentFile = _files.FirstOrDefault(f => f.Name.IsSupportedDocument());
            var signatures = documentFile != null
                ? _files.Where(f => f.Id == documentFile.Id).SelectMany(f => f.Signatures).ToList()
                : _files.SelectMany(f => f.Signatures).ToList();
            var signatureDefinitions = signatures.Where(s => s.IsAdditional);
            definitions.AddRange(signatureDefinitions);
            return definitions;
        }

        public IList<Annotation> DownloadAnnotations()
        {
            var annotations = new List<Annotation>();
            var files = _files.Where(f => f.Name.IsAnnotationFile()).ToList();
            foreach (var file in files)
            {
                var fileData = _fileLoader.Download(file.Id, file.Size);
                using (var stream = new MemoryStream(fileData))
                {
                    // Each file is deserialized, cast to Annotation and passed through
                    // ChangeMicrosoftModificationTime before being collected.
                    var annotation = (Annotation)AnnotationSerializer.Deserialize(stream);
                    annotation.ChangeMicrosoftModificationTime();
                    annotations.Add(annotation);
                }
            }
            return annotations;
        }

        public AnnotationMessages DownloadAnnotationsMessages()
        {
            var annotationMessages = new List<DAnnotationMessage>();
            var files = _files.Where(f => f.Name.IsAnnotationMessageFile()).ToList();
            foreach (var file in files)
            {
                var fileData = _fileLoader.Download(file.Id, file.Size);
                using (var stream = new MemoryStream(fileData))
                {
                    var messages = (DAnnotationMessage)MessageSerializer.Deserialize(stream);
                    annotationMessages.Add(messages);
                }
            }
            // Always a new object with a list, empty when no message files exist, so callers can
            // read Messages without a null check.
            return new AnnotationMessages { Messages = annotationMessages };
        }

        /// <summary>
        /// Matches the exact name PilotTextLabels and reads the whole file as text; StreamReader
        /// honours a byte order mark and otherwise reads UTF-8. Null when absent.
        /// </summary>
        public string DownloadTextLabels()
        {
            var textLabels = _files.FirstOrDefault(f => f.Name.Equals("PilotTextLabels"));
            if (textLabels == null) return null;

            var data = _fileLoader.Download(textLabels.Id, textLabels.Size);
            using (var stream = new MemoryStream(data))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Same as DownloadTextLabels, for the file named PilotBarcode.
        /// </summary>
        public string DownloadBarcode()
        {
            var barcode = _files.FirstOrDefault(f => f.Name.Equals("PilotBarcode"));
            if (barcode == null) return null;

            var data = _fileLoader.Download(barcode.Id, barcode.Size);
            using (var stream = new MemoryStream(data))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Element files are found by name substring. An element is skipped when it deserializes to
        /// null, when one with the same ElementId was already taken, so the first wins, or when its
        /// content file, named by GetContentFileName, is not in the list.
        /// </summary>
        public IList<GraphicLayerElement> DownloadGraphicLayerElements()
        {
            var graphicElements = new List<GraphicLayerElement>();
            var graphicLayerFiles = _files.Where(f => f.Name.Contains("PILOT_GRAPHIC_LAYER_ELEMENT_")).ToList();
            foreach (var file in graphicLayerFiles)
            {
                var fileData = _fileLoader.Download(file.Id, file.Size);
                using (var stream = new MemoryStream(fileData))
                {
                    var graphicElement = GraphicLayerElement.Deserialize(stream);
                    if (graphicElement == null || graphicElements.Any(g => g.ElementId == graphicElement.ElementId)) continue;

                    var contentFileName = graphicElement.GetContentFileName();
                    var contentFile = _files.FirstOrDefault(f => f.Name.Equals(contentFileName));
                    if (contentFile == null) continue;
                    
                    // Added before its content is downloaded; the content is then set on the same
                    // object, so the list entry receives it.
                    graphicElements.Add(graphicElement);

                    var contentFileData = _fileLoader.Download(contentFile.Id, contentFile.Size);
                    using (var contentFileStream = new MemoryStream(contentFileData))
                    {
                        // The factory builds the content from the bytes according to the element's
                        // ContentType.
                        var content = new GraphicElementContentFactory().MakeContent(graphicElement.ContentType, contentFileStream);
                        graphicElement.GraphicLayerElementContent = content;
                    }
                }
            }
            return graphicElements;
        }
    }
}
