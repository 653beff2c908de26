/*
 * Wraps a loaded XAML element and serializes it back to markup on request.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace Pilot.Xps.Domain.GraphicLayer
{
    internal class XamlGraphicLayerElementContent : IGraphicLayerElementContent
    {
        public XamlGraphicLayerElementContent(FrameworkElement uiElement)
        {
            Element = uiElement;
        }

        public FrameworkElement Element { get; private set; }

        public Stream GetStream()
        {
            string xamlString = XamlWriter.Save(Element);
            var stream = new MemoryStream();
            // The writer is flushed rather than disposed, because disposing it would close the
            // returned stream. The position is reset so readers start at the beginning, and each
            // call builds a new stream.
            var writer = new StreamWriter(stream);
            writer.Write(xamlString);
            writer.Flush();
            stream.Position = 0;

            return stream;
        }
    }
}
