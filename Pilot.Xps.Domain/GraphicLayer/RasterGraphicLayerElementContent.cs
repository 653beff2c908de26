/*
 * Holds a bitmap graphic-layer element as a WPF Image sized to the bitmap, and keeps the stream
 * from construction for GetStream. SetBitmap swaps the displayed image without explicit size and
 * leaves that stream unchanged.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pilot.Xps.Domain.IO;

namespace Pilot.Xps.Domain.GraphicLayer
{
    internal class RasterGraphicLayerElementContent : IGraphicLayerElementContent
    {
        private readonly Stream _stream;

        public RasterGraphicLayerElementContent(ImageSource bitmap, Stream stream)
        {
            _stream = IoUtils.CreateMemoryStream(stream);
            var image = new Image { Source = bitmap, Width = bitmap.Width, Height = bitmap.Height };
            Element = image;
        }

        public FrameworkElement Element { get; private set; }

        public void SetBitmap(ImageSource bitmap)
        {
            var image = new Image { Source = bitmap };
            Element = image;
        }

        public Stream GetStream()
        {
            return _stream;
        }
    }
}
