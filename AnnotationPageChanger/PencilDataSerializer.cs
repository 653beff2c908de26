/*
 * Provides the serializer TransformGeometry uses to read pencil data and writes a changed
 * PencilData back as single-line XML.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AnnotationPageChanger
{
    internal class PencilDataSerializer
    {
        /// <summary>
        /// FromTypes returns an array even for one type, so index 0 is the PencilData serializer.
        /// </summary>
        public static readonly XmlSerializer Serializer = XmlSerializer.FromTypes(new[] { typeof(PencilData) })[0];
        public static string SerializeToString(PencilData pencilData)
        {
            var settings = new XmlWriterSettings { Indent = false, NewLineHandling = NewLineHandling.None };
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    Serializer.Serialize(xmlWriter, pencilData);
                    return stringWriter.ToString();
                }
            }
        }
    }
}
