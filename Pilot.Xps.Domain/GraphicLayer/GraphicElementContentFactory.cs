/*
 * Turns stored graphic-layer content into WPF elements. A "bitmap" stream is decoded into a frozen
 * image. A "xaml" stream is read as text, checked by IsSafe and loaded with XamlReader. Any other
 * content type gives null. For xaml, empty, rejected or unloadable markup gives a content object
 * whose Element is null, with no exception. Bitmap decoding errors are not caught here.
 */
using System.IO;
using System.Linq;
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
                    // Disposing the reader also closes the caller's stream. The bitmap branch
                    // instead hands the stream on to the content object.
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
                if (!IsSafe(xElement)) return null;
                // The checked tree is serialized again, so the markup loaded is exactly the one
                // IsSafe inspected.
                uiElement = xElement.ToString();
                var namespaceManager = new XmlNamespaceManager(new NameTable());
                // Binds the empty prefix to the WPF presentation namespace, so element names still
                // resolve in markup without an xmlns declaration.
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

        /// <summary>
        /// The markup is stored by other users: it may name no types but WPF's and those of the System
        /// namespace, call no method and load no further markup.
        /// </summary>
        private static bool IsSafe(XElement root)
        {
            // Every element and attribute in the tree is tested. Any one of these rejects the
            // whole markup: a name in ForbiddenNames, a namespace declaration outside
            // AllowedNamespaces, or a Source attribute on a ResourceDictionary element.
            return root.DescendantsAndSelf().All(e => !ForbiddenNames.Contains(e.Name.LocalName) && e.Attributes().All(a =>
                !ForbiddenNames.Contains(a.Name.LocalName) && (!a.IsNamespaceDeclaration || AllowedNamespaces.Contains(a.Value)) &&
                !(a.Name.LocalName == "Source" && e.Name.LocalName == "ResourceDictionary")));
        }

        private static readonly string[] AllowedNamespaces = { "http://schemas.microsoft.com/winfx/2006/xaml/presentation", "http://schemas.microsoft.com/winfx/2006/xaml", "clr-namespace:System;assembly=mscorlib" };
        private static readonly string[] ForbiddenNames = { "ObjectDataProvider", "Frame", "ResourceDictionary.Source", "FactoryMethod", "Arguments" };

        private BitmapImage CreateBitmapFromStream(Stream stream)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            // OnLoad decodes the whole stream during EndInit. Freeze makes the image read-only so
            // it can be used from other threads.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
