using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace Pilot.Xps.Domain.GraphicLayer
{
    internal class GraphicElementContentFactory : IGraphicElementContentFactory
    {
        public IGraphicLayerElementContent MakeContent(string contentType, Stream stream)
        {
            switch (contentType)
            {
                case "bitmap":
                    var bitmap = CreateBitmapFromStream(stream);
                    return new RasterGraphicLayerElementContent(bitmap, stream);
                case "xaml":
                    using (var reader = new StreamReader(stream))
                    {
                        var str = reader.ReadToEnd();
                        var element = ParseToControl(str);
                        return new XamlGraphicLayerElementContent(element);
                    }
            }
            return null;
        }

        private static FrameworkElement ParseToControl(string uiElement)
        {
            if (string.IsNullOrEmpty(uiElement)) return null;
            try
            {
                FrameworkElement value = null;
                var xElement = XElement.Parse(uiElement);
                uiElement = xElement.ToString();
                var namespaceManager = new XmlNamespaceManager(new NameTable());
                namespaceManager.AddNamespace(string.Empty, "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                var context = new XmlParserContext(null, namespaceManager, null, XmlSpace.None);
                var xmlReader = XmlReader.Create(new StringReader(uiElement), null, context);
                value = XamlReader.Load(xmlReader) as FrameworkElement;
                return value;
            }
            catch
            {
                return null;
            }
        }

        private BitmapImage CreateBitmapFromStream(Stream stream)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
