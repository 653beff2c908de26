/*
 * Serializes an object to XAML, unescapes "{}{" to "{", replaces the default presentation
 * namespace declaration with additionalAttributes (removing it when that is empty), and trims the
 * text.
 */
using System.Windows;
using System.Windows.Markup;

namespace Pilot.Xps.Domain.Tools
{
    internal static class XamlWriterForGraphicElement
    {
        public static string Save(object graphicElement, string additionalAttributes = "")
        {
            var s = XamlWriter.Save(graphicElement);
            s = s.Replace("{}{", "{").Replace("xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"", additionalAttributes);
            s = s.Trim();

            return s;
        }
    }
}
