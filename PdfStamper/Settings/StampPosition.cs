/*
 * X and Y of a stamp's top-left corner in page points, with Y growing downward, as stored in the
 * stamp-position JSON files.
 */
namespace PdfStamper.Settings
{
    class StampPosition
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
