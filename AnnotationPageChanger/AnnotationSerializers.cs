/*
 * Holds the XML serializer for the annotation list stored in the "annotation" attribute and writes
 * a list back as single-line XML. AnnotationPageChanger reads with the serializer and saves with
 * SerializeToString.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Welletec.Pilot.SDK;

namespace AnnotationPageChanger
{
    internal class AnnotationSerializers
    {
        /// <summary>
        /// FromTypes returns serializers in the order of the given types, so index 0 is the one for
        /// the list.
        /// </summary>
        public static readonly XmlSerializer AnnotationSerializer = XmlSerializer.FromTypes(new[] { typeof(List<XpsAnnotation>), typeof(XpsAnnotation) })[0];

        public static string SerializeToString(List<XpsAnnotation> annotationContainers)
        {
            // With no indentation and no newline handling, the stored attribute stays on one line.
            var settings = new XmlWriterSettings { Indent = false, NewLineHandling = NewLineHandling.None };
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    AnnotationSerializer.Serialize(xmlWriter, annotationContainers);
                    return stringWriter.ToString();
                }
            }
        }
    }
}
