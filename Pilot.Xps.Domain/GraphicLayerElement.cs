using System;
using System.IO;
using System.Windows;
using System.Xml.Serialization;

namespace Pilot.Xps.Domain
{
    /// <summary>
    /// An element of a document's graphic layer (a picture or a XAML drawing placed on a page), kept
    /// as an XML file beside the document; its content is a file of its own.
    /// </summary>
    public class GraphicLayerElement
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(GraphicLayerElement));

        public Guid ElementId { get; set; }

        /// <summary>
        /// "xaml" or "bitmap".
        /// </summary>
        public string ContentType { get; set; }

        public bool IsFloating { get; set; }

        public int PageNumber { get; set; }

        public Point Scale { get; set; } = new Point(1, 1);

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double Angle { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        [XmlIgnore]
        public IGraphicLayerElementContent GraphicLayerElementContent { get; set; }

        public string GetContentFileName()
        {
            return "PILOT_CONTENT_GRAPHIC_ELEMENT_" + ElementId;
        }

        /// <summary>
        /// Null when the stream holds no element.
        /// </summary>
        public static GraphicLayerElement Deserialize(Stream stream)
        {
            try
            {
                return Serializer.Deserialize(stream) as GraphicLayerElement;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public void Serialize(Stream stream)
        {
            Serializer.Serialize(stream, this);
        }
    }
}
