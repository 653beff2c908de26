/*
 * Converts between TextLabel and a WPF TextBlock in both directions and measures text.
 * DrawTextBlock builds the block with one run per line and parses the label's string coordinates
 * into Canvas.Left and Canvas.Top. GeTextLabelFromTextBlock writes the block's font, size and
 * canvas position back into a label, using invariant-culture coordinates. The other two methods
 * measure a string in a block's font and clamp a point to non-negative coordinates.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.Common.Utils;

namespace Pilot.Xps.Domain.Labels
{
    /// <summary>
    /// Turns text labels into WPF text blocks and back, and measures them.
    /// </summary>
    internal static class BarcodeLabelsDrawer
    {
        /// <summary>
        /// One Run a line, with a LineBreak between lines; null for a label without text.
        /// </summary>
        public static TextBlock DrawTextBlock(TextLabel textLabel)
        {
            if (textLabel == null || string.IsNullOrEmpty(textLabel.Text))
                return null;

            var textBlock = new TextBlock
            {
                FontSize = textLabel.FontSize,
                TextWrapping = textLabel.TextWrapping,
                TextAlignment = textLabel.TextAlignment,
                Width = textLabel.Width,
                Height = textLabel.Height
            };
            if (!string.IsNullOrEmpty(textLabel.FontFamily))
                textBlock.FontFamily = new FontFamily(textLabel.FontFamily);

            // CRLF is normalized first, so "a\r\nb" splits into two lines and no stray "\r" is
            // left at a line end.
            var lines = textLabel.Text.Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    textBlock.Inlines.Add(new LineBreak());
                textBlock.Inlines.Add(new Run(lines[i]));
            }

            // A coordinate that does not parse leaves the canvas property unset.
            if (CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.LeftValue, out var left))
                Canvas.SetLeft(textBlock, left);
            if (CultureInvariantDoublesParseHelper.TryParseDouble(textLabel.TopValue, out var top))
                Canvas.SetTop(textBlock, top);
            return textBlock;
        }

        /// <summary>
        /// A label placed at the block's canvas position, aligned to the top left.
        /// </summary>
        public static TextLabel GeTextLabelFromTextBlock(TextBlock textBlock)
        {
            // An unset canvas coordinate reads as NaN and is written as "0"; invariant culture
            // keeps the dot, so "1.5" parses back on any culture.
            string Coordinate(double value) => double.IsNaN(value) ? "0" : value.ToString(CultureInfo.InvariantCulture);

            return new TextLabel
            {
                Text = textBlock.Text,
                FontSize = textBlock.FontSize,
                FontFamily = textBlock.FontFamily?.Source,
                TextWrapping = textBlock.TextWrapping,
                TextAlignment = textBlock.TextAlignment,
                Width = textBlock.Width,
                Height = textBlock.Height,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                LeftValue = Coordinate(Canvas.GetLeft(textBlock)),
                TopValue = Coordinate(Canvas.GetTop(textBlock))
            };
        }

        public static Size MeasureTextblock(TextBlock textBlock, string text)
        {
            // Null text is measured as empty; WidthIncludingTrailingWhitespace makes "ab " wider
            // than "ab", and pixelsPerDip is fixed at 1.0.
            var formattedText = new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize, Brushes.Black, 1.0);
            return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }

        /// <summary>
        /// Moves a point with a negative coordinate back onto the page.
        /// </summary>
        public static Point CorrectNegativePoint(double x, double y)
        {
            // For example, (-5, 3) becomes (0, 3); positive values are left unchanged.
            return new Point(Math.Max(0, x), Math.Max(0, y));
        }
    }
}
