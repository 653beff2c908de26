/*
 * Turns text into CODE_128 bars and emits them as XPS canvas markup or a serialized WPF Path, and
 * lays out prepared barcode descriptions on a page. Encode produces the module matrix, and GetEndX
 * merges each run of dark modules on its first row into one filled rectangle for GetBarcodeInPaths
 * and GetBarcodeDescription. GetBarcodeForXps picks one of three layout methods by whether the
 * description has a bar path, a text block or both. Each layout aligns an offset to the page,
 * wraps its content in a scaled "barcode" canvas and returns the markup with the integer item set
 * to 0.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Pilot.Xps.Domain.Labels;
using Pilot.Xps.Domain.Tools;
using ZXing;
using ZXing.Common;

namespace Pilot.Xps.Domain.Render
{
    internal class BarcodeCreator : IBarCodeCreator
    {
        /// <summary>
        /// PureBarcode asks ZXing for bars without human-readable text, so callers add their own
        /// text. Only row 0 of the matrix is read, since each row of a 1D code holds the same
        /// pattern.
        /// </summary>
        internal static BitMatrix Encode(string content)
        {
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new ZXing.Common.EncodingOptions
                {
                    PureBarcode = true
                }
            };
            return barcodeWriter.Encode(content);
        }

        /// <summary>
        /// RenderTransform "{scale}, 0, 0, {scale}, {offsetX}, {offsetY}" scales and then
        /// translates: scale "2" with offsets "10" and "20" gives "2, 0, 0, 2, 10, 20". The strings
        /// are inserted as given, so they must already be invariant-culture numbers. With showText
        /// false, textOnly yields an empty canvas.
        /// </summary>
        public static Tuple<string, Uri, Stream, int> GetBarcodeInPaths(string content, string offsetX, string offsetY, string barcodeHeight,
            string scale, bool showText, bool textOnly)
        {
            var barcodeXps = new Tuple<string, Uri, Stream, int>("", null, null, 0);
            var resultStringBuilder = new StringBuilder();

            var matrix = Encode(content);
            resultStringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">", offsetX, offsetY, scale);
            if (!textOnly)
            {
                // Each dark run becomes one rectangle of barcodeHeight; for row 1,1,0,1 the first
                // gives "M 0,0 L 2,0 2,h 0,h Z". Setting x to newX and then incrementing skips
                // newX, which is a light module or Width, so no dark module is lost.
                for (var x = 0; x < matrix.Width; x += 1)
                {
                    if (!matrix[x, 0]) continue;
                    var newX = GetEndX(matrix, x);
                    resultStringBuilder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"M {0},0 L {1},0 {1},{2} {0},{2} Z\" Fill=\"#000000\" />", x, newX, barcodeHeight);
                    x = newX;
                }
            }

            if (showText)
            {
                var textBlock = new TextBlock
                {
                    Text = content,
                    Width = matrix.Width,
                    TextAlignment = TextAlignment.Center
                };

                // The text block sized to the matrix width is replaced by one with no fixed width,
                // so text-only output takes the text's own width.
                if (textOnly)
                {
                    textBlock = new TextBlock
                    {
                        Text = content,
                        TextAlignment = TextAlignment.Center
                    };

                    barcodeXps = XpsWriter.GenerateGlyphsFromTextBlock(textBlock);
                    // Transparent rectangle sized to the text's ActualWidth and ActualHeight, read
                    // after glyph generation, so the canvas content covers the whole text.
                    resultStringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", textBlock.ActualWidth, textBlock.ActualHeight);
                }
                else
                {
                    // Parsed with the invariant culture: "40.5" works, "40,5" throws
                    // FormatException. Setting Canvas.Top places the text directly under the bars.
                    var height = Convert.ToDouble(barcodeHeight, System.Globalization.CultureInfo.InvariantCulture);
                    Canvas.SetTop(textBlock, height);
                    barcodeXps = XpsWriter.GenerateGlyphsFromTextBlock(textBlock);
                    // Covers bars and text together: width 90, bar height 40 and text height 12
                    // give a 90 by 52 transparent rectangle.
                    resultStringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", matrix.Width, textBlock.ActualHeight + height);
                }

                resultStringBuilder.Append(barcodeXps.Item1);
            }

            resultStringBuilder.Append("</Canvas>");
            // The assembled canvas replaces the glyph string in Item1, while Item2 and Item3 from
            // glyph generation are carried through.
            barcodeXps = new Tuple<string, Uri, Stream, int>(resultStringBuilder.ToString(), barcodeXps.Item2, barcodeXps.Item3, 0);

            return barcodeXps;
        }

        Tuple<string, Uri, Stream, int> IBarCodeCreator.GetBarcodeInPaths(string content, string offsetX, string offsetY, string barcodeHeight,
            string scale, bool showText, bool textOnly)
        {
            return GetBarcodeInPaths(content, offsetX, offsetY, barcodeHeight, scale, showText, textOnly);
        }

        /// <summary>
        /// Concatenates every run rectangle into one Data string for a single black Path, then
        /// serializes it; no text is produced. x and y are compared to the exact string "0", and
        /// any other value must parse under the invariant culture or double.Parse throws.
        /// </summary>
        public static string GetBarcodeDescription(string content, string barcodeHeight, string x, string y)
        {
            var resultStringBuilder = new StringBuilder();

            var matrix = Encode(content);
            for (var i = 0; i < matrix.Width; i++)
            {
                if (!matrix[i, 0]) continue;
                var newX = GetEndX(matrix, i);
                resultStringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "M {0},0 L {1},0 {1},{2} {0},{2} Z ", i, newX, barcodeHeight);
                i = newX;
            }
            var barcode = new System.Windows.Shapes.Path
            {
                Data = System.Windows.Media.Geometry.Parse(resultStringBuilder.ToString()),
                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0))
            };
            if (!x.Equals( "0")) Canvas.SetLeft(barcode, double.Parse(x, System.Globalization.CultureInfo.InvariantCulture));
            if (!y.Equals( "0")) Canvas.SetTop(barcode, double.Parse(y, System.Globalization.CultureInfo.InvariantCulture));

            var strRepresentation = XamlWriterForGraphicElement.Save(barcode, "");

            return strRepresentation;
        }
        

        /// <summary>
        /// Returns the index of the first light module after currentPosX on row 0, or Width if the
        /// run reaches the end. For row 1,1,1,0 and start 0 the result is 3, the exclusive right
        /// edge of the rectangle.
        /// </summary>
        private static int GetEndX(BitMatrix matrix, int currentPosX)
        {
            var newX = currentPosX + 1;
            for (; newX < matrix.Width; newX++)
            {
                if (!matrix[newX, 0])
                {
                    break;
                }
            }

            return newX;
        }

        /// <summary>
        /// A description with both path and text gets the full layout, one with only one of them
        /// gets the matching single layout, and one with neither throws ArgumentNullException. The
        /// chosen method appends the whole canvas to the shared builder.
        /// </summary>
        public Tuple<string, Uri, Stream, int> GetBarcodeForXps(BarcodeDescription barcode, System.Windows.Size pageSize)
        {
            if (barcode == null) return null;
            var resultStringBuilder = new StringBuilder();

            if (barcode.Barcode != null && barcode.TextBlock != null)
            {
                return GetCanvasFullBarcode(resultStringBuilder, barcode, pageSize);
            }
            if (barcode.Barcode != null && barcode.TextBlock == null)
            {
                return GetCanvasForPathOnlyBarcode(resultStringBuilder, barcode, pageSize);
            }
            if (barcode.Barcode == null && barcode.TextBlock != null)
            {
                return GetCanvasForTextOnlyBarcode(resultStringBuilder, barcode, pageSize);
            }

            throw new ArgumentNullException(nameof(barcode));
        }

        private Tuple<string, Uri, Stream, int> GetCanvasForTextOnlyBarcode(StringBuilder result, BarcodeDescription barcode, System.Windows.Size pageSize)
        {
            // topBarcode holds the horizontal offset from Canvas.Left and leftBarcode the vertical
            // one from Canvas.Top; an unset NaN counts as 0.
            var topBarcode = double.IsNaN(Canvas.GetLeft(barcode.TextBlock)) ? 0 : Canvas.GetLeft(barcode.TextBlock);
            var leftBarcode = double.IsNaN(Canvas.GetTop(barcode.TextBlock)) ? 0 : Canvas.GetTop(barcode.TextBlock);
            var barcodeXps = XpsWriter.GenerateGlyphsFromTextBlock(barcode.TextBlock);

            // Right puts the block's right edge at page width plus offset: width 800, offset -10,
            // desired width 100 give 690. Center gives (800 - 100) / 2 + offset. Other values,
            // Left and Stretch included, keep the raw offset; the vertical switch works the same
            // with heights.
            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    topBarcode = pageSize.Width + topBarcode - barcode.TextBlock.DesiredSize.Width; break;
                case HorizontalAlignment.Center:
                    topBarcode = (pageSize.Width - barcode.TextBlock.DesiredSize.Width) / 2 + topBarcode; break;
            }
            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    leftBarcode = pageSize.Height + leftBarcode - barcode.TextBlock.DesiredSize.Height; break;
                case VerticalAlignment.Center:
                    leftBarcode = (pageSize.Height - barcode.TextBlock.DesiredSize.Height) / 2 + leftBarcode; break;
            }

            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                topBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), leftBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), barcode.Scale);

            var xpsText = barcodeXps.Item1;
            // Expects one XML element with a RenderTransform attribute; it is reset to identity
            // because the canvas transform already positions and scales the text.
            var xml = System.Xml.Linq.XElement.Parse(xpsText);
            xml.Attribute("RenderTransform").Value = "1, 0, 0, 1, 0, 0";
            xpsText = xml.ToString();

            result.Append(xpsText);
            result.Append("</Canvas>");
            barcodeXps = new Tuple<string, Uri, Stream, int>(result.ToString(), barcodeXps.Item2, barcodeXps.Item3, 0);

            return barcodeXps;
        }

        private Tuple<string, Uri, Stream, int> GetCanvasForPathOnlyBarcode(StringBuilder result, BarcodeDescription barcode, System.Windows.Size pageSize)
        {
            var topBarcode = double.IsNaN(Canvas.GetLeft(barcode.Barcode)) ? 0 : Canvas.GetLeft(barcode.Barcode);
            var leftBarcode = double.IsNaN(Canvas.GetTop(barcode.Barcode)) ? 0 : Canvas.GetTop(barcode.Barcode);
            // Size is taken as the geometry's bottom-right corner, i.e. the extent from the
            // origin, so any margin left of or above the bars counts: width 800, offset 0, right
            // edge 300 give 500 for Right.
            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    topBarcode = pageSize.Width + topBarcode - barcode.Barcode.Data.Bounds.BottomRight.X; break;
                case HorizontalAlignment.Center:
                    topBarcode = (pageSize.Width - barcode.Barcode.Data.Bounds.BottomRight.X) / 2 + topBarcode; break;
            }
            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    leftBarcode = pageSize.Height + leftBarcode - barcode.Barcode.Data.Bounds.BottomRight.Y; break;
                case VerticalAlignment.Center:
                    leftBarcode = (pageSize.Height - barcode.Barcode.Data.Bounds.BottomRight.Y) / 2 + leftBarcode; break;
            }
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                topBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), leftBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), barcode.Scale);

            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"{0}\" Fill=\"#000000\" />", barcode.Barcode.Data);
            // No glyphs exist in this layout, so Item2 and Item3 of the result are null.
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", barcode.Barcode.Data.Bounds.TopRight.X, barcode.Barcode.Data.Bounds.Bottom);

            result.Append("</Canvas>");

            return new Tuple<string, Uri, Stream, int>(result.ToString(), null, null, 0);
        }

        private Tuple<string, Uri, Stream, int> GetCanvasFullBarcode(StringBuilder result, BarcodeDescription barcode, System.Windows.Size pageSize)
        {
            var topBarcode = double.IsNaN(Canvas.GetLeft(barcode.Barcode)) ? 0 : Canvas.GetLeft(barcode.Barcode);
            var leftBarcode = double.IsNaN(Canvas.GetTop(barcode.Barcode)) ? 0 : Canvas.GetTop(barcode.Barcode);
            switch (barcode.HorizontalAlignment)
            {
                case HorizontalAlignment.Right:
                    topBarcode = pageSize.Width + topBarcode - barcode.Barcode.Data.Bounds.BottomRight.X; break;
                case HorizontalAlignment.Center:
                    topBarcode = (pageSize.Width - barcode.Barcode.Data.Bounds.BottomRight.X) / 2 + topBarcode; break;
            }
            switch (barcode.VerticalAlignment)
            {
                case VerticalAlignment.Bottom:
                    leftBarcode = pageSize.Height + leftBarcode - barcode.Barcode.Data.Bounds.BottomRight.Y; break;
                case VerticalAlignment.Center:
                    leftBarcode = (pageSize.Height - barcode.Barcode.Data.Bounds.BottomRight.Y) / 2 + leftBarcode; break;
            }
            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Canvas Name=\"barcode\" RenderTransform=\"{2}, 0, 0, {2}, {0}, {1}\">",
                topBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), leftBarcode.ToString(System.Globalization.CultureInfo.InvariantCulture), barcode.Scale);

            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"{0}\" Fill=\"#000000\" />", barcode.Barcode.Data);

            var barcodeXps = XpsWriter.GenerateGlyphsFromTextBlock(barcode.TextBlock);

            // Width and height of the transparent rectangle: the bars' right edge, and their
            // bottom plus the text height.
            double topText = barcode.Barcode.Data.Bounds.TopRight.X;
            double leftText = barcode.Barcode.Data.Bounds.Bottom + barcode.TextBlock.ActualHeight;

            result.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<Path Data=\"M 0,0 L {0},0 {0},{1} 0,{1} Z\" Opacity=\"0\"/>", topText, leftText);

            var xpsText = barcodeXps.Item1;
            var width = barcode.TextBlock.ActualWidth;
            // Centers the text under the bars: right edge 200 and text width 120 give 40; text
            // wider than the bars gets a negative indent and overhangs both sides.
            var indentText = (barcode.Barcode.Data.Bounds.TopRight.X - width) / 2;

            var xml = System.Xml.Linq.XElement.Parse(xpsText);
            xml.Attribute("RenderTransform").Value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "1, 0, 0, 1, {0}, {1}", indentText, barcode.Barcode.Data.Bounds.Bottom);
            xpsText = xml.ToString();

            result.Append(xpsText);
            result.Append("</Canvas>");
            barcodeXps = new Tuple<string, Uri, Stream, int>(result.ToString(), barcodeXps.Item2, barcodeXps.Item3, 0);
            return barcodeXps;
        }
    }

    /// <summary>
    /// Plain holder for an image's pixel size, resolution, XPS image type and part URI string.
    /// </summary>
    internal class ImageInfo
    {
        public int Width;
        public int Height;
        public float HorizontalResolution;
        public float VerticalResolution;
        public System.Windows.Xps.Packaging.XpsImageType XpsImageType;
        public string Uri;
    }
}
