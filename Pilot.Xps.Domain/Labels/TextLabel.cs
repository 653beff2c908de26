/*
 * Reads one label element's attributes into plain properties, falling back to defaults for missing
 * or unparseable values. The parameterless constructor leaves only the property initializers'
 * defaults.
 */
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// One text label of the document type's configuration: a TextBlock element whose text may hold
    /// {attribute} placeholders.
    /// </summary>
    public class TextLabel
    {
        public TextLabel()
        {
        }

        /// <summary>
        /// The xml must be one well-formed element; XElement.Parse throws otherwise.
        /// </summary>
        public TextLabel(string xml)
        {
            var element = XElement.Parse(xml);
            // Attr gives null for a missing attribute, and the parsers below turn that null into
            // their defaults.
            string Attr(string name) => element.Attribute(name)?.Value;
            // Flag is true only for a value that bool.TryParse reads as true, such as "true" or
            // "True". A missing attribute or any other text gives false.
            bool Flag(string name) => bool.TryParse(Attr(name), out var value) && value;
            // Numbers parse with the invariant culture, so "1.5" means one and a half on every
            // machine. A missing or bad value gives the default.
            double Number(string name, double defaultValue) =>
                double.TryParse(Attr(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
            // Enum.TryParse without ignoreCase matches names case-sensitively, so "center" falls
            // back to the default while "Center" parses.
            T Enum<T>(string name, T defaultValue) where T : struct =>
                System.Enum.TryParse(Attr(name), out T value) ? value : defaultValue;

            // An explicit text attribute wins over the element's inner text, even when the
            // attribute is empty.
            Text = Attr(BarcodeLabelsConstants.TEXT) ?? element.Value;
            PageRange = Attr(BarcodeLabelsConstants.TEXT_LABEL_PAGE_RANGE);
            HideIfEmptyValue = Flag(BarcodeLabelsConstants.HIDE_IF_EMPTY_VALUE_ATTRIBUTE);
            KeepWithinPageBounds = Flag(BarcodeLabelsConstants.KEEP_WITHIN_PAGE_BOUNDS_ATTRIBUTE);
            Angle = Number(BarcodeLabelsConstants.ANGLE_ATTRIBUTE, 0);
            FontSize = Number(BarcodeLabelsConstants.FONT_SIZE, 12);
            FontFamily = Attr(BarcodeLabelsConstants.FONT_FAMILY);
            // A NaN width or height marks a size that was not given.
            Width = Number(BarcodeLabelsConstants.WIDTH, double.NaN);
            Height = Number(BarcodeLabelsConstants.HEIGHT, double.NaN);
            TextWrapping = Enum(BarcodeLabelsConstants.TEXT_WRAP, TextWrapping.NoWrap);
            TextAlignment = Enum(BarcodeLabelsConstants.TEXT_ALIGNMENT, TextAlignment.Left);
            HorizontalAlignment = Enum(BarcodeLabelsConstants.HORIZONTAL_ALIGNMENT, HorizontalAlignment.Left);
            VerticalAlignment = Enum(BarcodeLabelsConstants.VERTICAL_ALIGNMENT, VerticalAlignment.Top);
            // The canvas offsets stay raw strings; nothing in this class parses them.
            LeftValue = Attr(BarcodeLabelsConstants.CANVAS_LEFT);
            RightValue = Attr(BarcodeLabelsConstants.CANVAS_RIGHT);
            TopValue = Attr(BarcodeLabelsConstants.CANVAS_TOP);
            BottomValue = Attr(BarcodeLabelsConstants.CANVAS_BOTTOM);
        }

        public string Text { get; set; }
        public string PageRange { get; set; }
        public bool HideIfEmptyValue { get; set; }
        public bool KeepWithinPageBounds { get; set; }
        public double Angle { get; set; }
        public double FontSize { get; set; } = 12;
        public string FontFamily { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public TextWrapping TextWrapping { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public string LeftValue { get; set; }
        public string RightValue { get; set; }
        public string TopValue { get; set; }
        public string BottomValue { get; set; }
    }
}
