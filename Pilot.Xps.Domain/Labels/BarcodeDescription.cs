/*
 * Describes a barcode and its caption placed on pages: angle, scale, alignment, page range,
 * floating flag, offsets kept as strings, and the WPF text block and path that draw them.
 */
using System.Windows;

namespace Pilot.Xps.Domain.Labels
{
    public class BarcodeDescription
    {
        public double Angle { get; set; }
        public string PageRange { get; set; }
        public double Scale { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public System.Windows.Controls.TextBlock TextBlock { get; set; }
        public System.Windows.Shapes.Path Barcode { get; set; }
        public string BarcodeOffsetX { get; set; }
        public string BarcodeOffsetY { get; set; }
        public bool IsFloating { get; set; }
    }
}
