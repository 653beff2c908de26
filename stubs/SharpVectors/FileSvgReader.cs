// Stand-in for SharpVectors (SharpVectors.Converters, SharpVectors.Renderers.Wpf). It is an SVG
// renderer and is not rebuilt here: Read checks that the stream holds an SVG document and returns an
// empty drawing.
using System;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;

namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
    }
}

namespace SharpVectors.Converters
{
    using SharpVectors.Renderers.Wpf;

    public class FileSvgReader
    {
        public FileSvgReader(WpfDrawingSettings settings)
        {
            Settings = settings;
        }

        public WpfDrawingSettings Settings { get; }

        public DrawingGroup Read(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null || root.Name.LocalName != "svg")
                throw new InvalidDataException("Not an SVG document");
            return new DrawingGroup();
        }
    }
}
