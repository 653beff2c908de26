/*
 * Four corner positions on a page.
 */
using Newtonsoft.Json;

namespace PdfStamper.Settings
{
    enum Position
    {
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }
}
