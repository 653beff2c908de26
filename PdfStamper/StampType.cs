using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using Newtonsoft.Json;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;
using PdfSharp.Pdf.Content.Objects;
using PdfStamper.Certificates;
using Color = PdfSharp.Drawing.XColor;
using PdfStamper.Settings;

namespace PdfStamper
{
    /// <summary>
    /// Kind of stamp: a signature mark, or a release into production.
    /// </summary>
    public enum StampType
    {
        Signature,
        IntoProduction
    }
}
