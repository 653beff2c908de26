/*
 * Opens a PDF from a stream with PDFsharp, draws stamps on chosen pages and saves the result back
 * into the same stream. The constructor installs the embedded-font resolver, reads the whole
 * document and rewinds the stream. Callers then query the page count and size, call AddStamp for
 * each certificate and finally SaveStamps, before disposing. In Metadata mode each stamp is drawn
 * into a form XObject and attached as a rubber-stamp annotation named with the certificate id. In
 * any other mode it is drawn straight onto the page content.
 */
using System;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using Pilot.WebServer.SDK;
using PdfStamper.Certificates;
using PdfStamper.Resources;
using PdfStamper.Settings;

namespace PdfStamper
{
    internal class StampCreator : IDisposable
    {
        private readonly PdfDocument _document;
        private readonly PdfStamperMode _stamperMode;
        private readonly SettingsModel _settingsModel;
        private readonly Stream _documentStream;
        
        public StampCreator(Stream originalStream, PdfStamperMode stamperMode, SettingsModel settingsModel)
        {
            // The resolver is installed before any XFont is created so that Constants.FONT_NAME
            // resolves to the embedded font. The setting is global to PDFsharp.
            GlobalFontSettings.FontResolver = new FontResolver();
            _stamperMode = stamperMode;
            _documentStream = originalStream;
            // The whole stream is parsed here. Rewinding afterwards leaves it ready to be
            // overwritten by SaveStamps.
            _document = PdfReader.Open(_documentStream);
            _documentStream.Position = 0;
            _settingsModel = settingsModel;
        }
        
        public int GetPagesCount()
        {
            return _document.PageCount;
        }

        public XSize GetPageSize(int pageNumber)
        {
            // Indexes are 0-based, so on a 3-page file any index of 3 or more throws
            // ArgumentOutOfRangeException.
            if (pageNumber >= _document.Pages.Count)
                throw new ArgumentOutOfRangeException(nameof(pageNumber));

            var height = _document.Pages[pageNumber].Height;
            
            return new XSize(_document.Pages[pageNumber].Width.Point, height.Point);
        }

        public void SaveStamps()
        {
            // The document was read whole when opened, so the stream is emptied first and no old
            // trailing bytes remain after the output.
            _documentStream.SetLength(0);
            // Passing false keeps the stream open after saving, so the caller can go on using it.
            _document.Save(_documentStream, false);
        }
        
        public void Dispose()
        {
            // Only the document is disposed. The stream belongs to the caller.
            _document.Dispose();
        }

        
        public void AddStamp(int pageNumber, CertificateInfo certInfo, StampPosition stampPosition, XSize stampSize, StampType stampType)
        {
            var page = _document.Pages[pageNumber];
            using var gfx = XGraphics.FromPdfPage(page);
            var currentPosition = new XPoint(stampPosition.X, stampPosition.Y);
            var rect = new XRect(currentPosition, stampSize);
            // The rectangle is mapped from drawing coordinates, where Y grows downward, into
            // default PDF page space, which the annotation rectangle uses.
            var stampRect = gfx.Transformer.WorldToDefaultPage(rect);

            XForm? xForm = null;
            XGraphics drawGfx;

            if (_stamperMode == PdfStamperMode.Metadata)
            {
                xForm = new XForm(_document, stampSize);
                drawGfx = XGraphics.FromForm(xForm);
                // The form has its own coordinates, so drawing starts at its origin. The position
                // on the page is carried by stampRect instead.
                currentPosition = new XPoint(0, 0);
            }
            else
            {
                drawGfx = gfx;
            }

            // Disposing the form's graphics here finishes its content before the annotation below
            // refers to it.
            using (drawGfx)
            {
                // This 7-point font is used for the header and the certificate lines.
                var font = new XFont(Constants.FONT_NAME, 7);
                DrawRoundedRectangle(drawGfx, currentPosition, stampSize);
                
                if (stampType == StampType.Signature)
                    DrawSignatureStamp(certInfo, stampSize, drawGfx, font, currentPosition);
                
                if (stampType == StampType.IntoProduction)
                    DrawInProductionStamp(certInfo, stampSize, drawGfx, font, currentPosition);
            }
                
            // xForm is non-null here because it was created in the matching Metadata branch above.
            if (_stamperMode == PdfStamperMode.Metadata)
                AddStampToPage(certInfo, page, stampRect, xForm!);
        }

        private void AddStampToPage(CertificateInfo certInfo, PdfPage page, XRect stampRect,
            XForm form)
        {
            // The annotation covers the page-space rectangle computed in AddStamp, and the drawn
            // form becomes its appearance.
            var rubberStamp = new PdfRubberStampAnnotation
                { Rectangle = new PdfRectangle(stampRect) };
            
            SetAppearance(form, rubberStamp);
            SetId(rubberStamp, certInfo.Id);
            
            page.Annotations.Add(rubberStamp);
        }

        // Отрисовать печать для подписи
        private void DrawSignatureStamp(CertificateInfo certInfo, XSize stampSize, XGraphics drawGfx, XFont font,
            XPoint currentPosition)
        {
            // The header takes the top 28 points and the certificate details start below it.
            // XPoint is a struct passed by value, so restoring Y afterwards puts the logo back at
            // the stamp's top edge.
            var headerHeight = 28;
            DrawHeader(drawGfx, font, stampSize, headerHeight, currentPosition);
            currentPosition.Y += headerHeight;
            DrawCertificateInfo(drawGfx, font, certInfo, currentPosition, stampSize);
            currentPosition.Y -= headerHeight;
            if (_settingsModel.Image != null)
            {
                using var ms = new MemoryStream();
                ms.Write(_settingsModel.Image, 0, _settingsModel.Image.Length);
                // The logo is scaled to 32 by 32 points and placed 20 points right of and 4 points
                // below the stamp corner. That is inside the 62-point strip left of the header
                // text.
                using var xImage = XImage.FromStream(ms);
                var imgWidth = 32;
                var imgHeight = 32;

                drawGfx.DrawImage(xImage, currentPosition.X + 20, currentPosition.Y + 4, imgWidth, imgHeight);
            }
        }

        // Отрисовать печать для В ПРОИЗВОДСТВО РАБОТ
        private void DrawInProductionStamp(CertificateInfo certInfo, XSize stampSize, XGraphics drawGfx, XFont font,
            XPoint currentPos)
        {
            var headerFont = new XFont(Constants.FONT_NAME, 12, XFontStyleEx.Bold); 
            var offset = 5; 
            // The heading's baseline sits 20 points below the stamp top and 35 points in. The
            // certificate block then starts 5 points lower, at 25.
            currentPos.Y += offset * 4;
            
            drawGfx.DrawString(Constants.INTO_PRODUCTION, headerFont, XBrushes.Black,
                new XPoint(currentPos.X + offset * 7, currentPos.Y));
            
            currentPos.Y += offset;
            DrawCertificateInfo(drawGfx, font, certInfo, currentPos, stampSize);
        }
        
        // Отрисовать информацию о сертификате 
        private void DrawCertificateInfo(XGraphics gfx, XFont font, CertificateInfo certInfo, XPoint currentPosition, XSize stampSize)
        {
            var xOffset = 1;
            // Relative to the given point, a black bar 10 points high starts 2 points down,
            // spanning the stamp width minus 1 point per side. The first text line's baseline is
            // 20 points down, and each later line is one font height lower. In a signature stamp,
            // the bar starts at 30 and the first line at 48.
            var startPosition = new XPoint(currentPosition.X + xOffset, currentPosition.Y + 2);
            
            var defInfoPosition = new XRect(startPosition.X, startPosition.Y, stampSize.Width - xOffset * 2, 10);
            gfx.DrawRectangle(XPens.Black, XBrushes.Black, defInfoPosition);
            gfx.DrawString("СВЕДЕНИЯ О СЕРТИФИКАТЕ ЭП", font, 
                XBrushes.White, defInfoPosition, XStringFormats.Center);
            var yOffset = 8;
            startPosition.Y += defInfoPosition.Height + yOffset;
            startPosition.X += 6;
            
            gfx.DrawString("Владелец: " + certInfo.Subject, font, XBrushes.Black,
                new XPoint(startPosition.X, startPosition.Y));
            startPosition.Y += font.Height;
            gfx.DrawString("Сертификат: " + certInfo.Thumbprint, font, XBrushes.Black,
                new XPoint(startPosition.X, startPosition.Y));
            startPosition.Y += font.Height;
            gfx.DrawString(
                string.Format("Действителен: с {0} до {1}", certInfo.ValidFrom, certInfo.ValidTo),
                font, XBrushes.Black, new XPoint(startPosition.X, startPosition.Y));
        }

        // Отрисовать обрамление 
        private static void DrawRoundedRectangle(XGraphics gfx, XPoint startPosition, XSize stampSize)
        {
            var xOffset = 1;
            // The frame is inset 1 point on every side, so the 218.3 by 70.9 point stamp gets a
            // 216.3 by 68.9 point frame with 5-point corner radii.
            var rect = new XRect(startPosition.X + xOffset, startPosition.Y + xOffset, stampSize.Width - xOffset * 2,
                stampSize.Height - xOffset * 2);

            var size = new XSize(5, 5);
            gfx.DrawRoundedRectangle(XPens.Black, XBrushes.Transparent, rect, size);
        }
        
        // Отрисовать шапку
        private void DrawHeader(XGraphics gfx, XFont font, XSize stampSize, double headerHeight, XPoint currentPosition)
        {
            var imageWidth = 62;
            var offset = 3;
            var x = currentPosition.X + imageWidth;
            var y = currentPosition.Y + offset;

            // XTextFormatter wraps and centres the header text in a box that starts 62 points from
            // the left and 3 from the top. The box is as wide as the stamp minus 62 and
            // headerHeight tall.
            var formatter = new XTextFormatter(gfx)
                { Alignment = XParagraphAlignment.Center };

            var rect = new XRect(x, y, stampSize.Width - imageWidth, headerHeight);
            
            formatter.DrawString(_settingsModel.StampHeader, font, XBrushes.Black, rect);
        }
        
        private void SetId(PdfDictionary? stamp, string stampId)
        {
            if (stamp == null)
                return;
         
            // /Name gets a fresh random value prefixed with "#". /NM holds the certificate id,
            // which is the same id GetStampPosition uses to find the position file.
            stamp.Elements.SetString("/Name", "#" + Guid.NewGuid());
            stamp.Elements.SetString("/NM", stampId);
        }
        
        private void SetAppearance(XForm? form, PdfDictionary? stamp)
        {
            if (form == null)
                return;

            // The dictionary's /N entry is the annotation's normal appearance. It is filled with
            // the form's XObject, which is obtained through reflection.
            var pdfForm = new PdfDictionary(_document);
            
            // Add the XObject to the annotation's appearance stream.
            pdfForm.Elements.Add("/N", form.GetPdfFormXObject());
            
            stamp.Elements.Add("/AP", pdfForm);
        }
    }
}
