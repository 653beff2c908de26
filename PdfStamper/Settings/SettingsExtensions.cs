/*
 * Turns a settings model and a page size into the top-left point of the first stamp, measuring the
 * millimetre offsets from the corner named by Position.
 */
using System;
using PdfSharp.Drawing;

namespace PdfStamper.Settings
{
    internal static class SettingsExtensions
    {
        public static StampPosition CalculateFirstPosition(this SettingsModel settingsModel, XSize pageSize)
        {
            var offsetX = XUnit.FromMillimeter(settingsModel.OffsetX);
            var offsetY = XUnit.FromMillimeter(settingsModel.OffsetY);
            switch (settingsModel.Position)
            {
                case Position.LeftTop:
                    return new StampPosition
                    {
                        X = offsetX.Point, 
                        Y = offsetY.Point
                    };
                // Right-side corners subtract the offset from the width. On a 595-point-wide page
                // with OffsetX 70 mm (about 198.4 points), X is about 396.6.
                case Position.RightTop:
                    return new StampPosition
                    {
                        X = pageSize.Width - offsetX.Point,
                        Y = offsetY.Point
                    };
                // With the defaults (LeftBottom, 70 and 125 mm) on a page 842 points high, the
                // point is X ≈ 198.4 and Y ≈ 842 − 354.3 = 487.7.
                case Position.LeftBottom:
                    return new StampPosition
                    {
                        X = offsetX.Point,
                        Y = pageSize.Height - offsetY.Point
                    };
                case Position.RightBottom:
                    return new StampPosition
                    {
                        X = pageSize.Width - offsetX.Point,
                        Y = pageSize.Height- offsetY.Point
                    };
                // Any other Position value, such as an undefined number read from JSON, throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(settingsModel.Position));
            }
         }
    }
}
