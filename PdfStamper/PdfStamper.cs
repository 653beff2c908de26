/*
 * Exported through MEF as IPdfStamper, this class draws one stamp per signer certificate onto one
 * page of a PDF stream, using settings for the document's type. AddStamps reads the certificates,
 * loads settings and opens the PDF through StampCreator. It places each stamp at its saved
 * position, or at a computed start point that shifts after every unsaved stamp, and then writes
 * the result back into the same stream. OnStampPositionChanged stores a moved stamp's coordinates.
 * CanAddStamps reports whether the matching snapshot holds a signed request whose last signature
 * type is neither CAdES_BES nor NA.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;
using PdfSharp.Drawing;
using PdfStamper.Certificates;
using PdfStamper.Settings;

namespace PdfStamper
{
    [Export(typeof(IPdfStamper))]
    public class PdfStamper : IPdfStamper
    {
        private readonly CertificateReader _certificateReader;
        private readonly SettingsManager _settingsManager;
        private readonly FileStampProvider _fileStampProvider;
        /// <summary>
        /// 77 by 25 mm, which is about 218.3 by 70.9 points.
        /// </summary>
        private readonly XSize _stampSize = new(XUnit.FromMillimeter(77).Point, XUnit.FromMillimeter(25).Point);
        
        [ImportingConstructor]
        public PdfStamper(IFileLoader fileLoader, ISettingsStore settingsStore, IModifierProvider modifierProvider)
        {
            _certificateReader = new CertificateReader(fileLoader);
            _settingsManager = new SettingsManager(settingsStore);
            _fileStampProvider = new FileStampProvider(fileLoader, modifierProvider);

        }

        public void AddStamps(Stream stream, PdfStamperMode mode, PdfDocumentContext context)
        {
            if (context.Document == null)
                return;

            var certInfoList = _certificateReader.GetCertificateInfoList(context);
            
            if (!certInfoList.Any())
                return;

            var settingsModel = _settingsManager.GetStampSettings(context.Document);
            
            using var stampCreator = new StampCreator(stream, mode, settingsModel);

            var pagesCount = stampCreator.GetPagesCount();

            // A fixed page number beyond the page count skips stamping entirely. For example,
            // PageNumber 5 on a 3-page file returns without saving anything.
            if (!settingsModel.IsOnLastPage && pagesCount < settingsModel.PageNumber)
                return;

            // PageNumber is 1-based in settings and becomes a 0-based index here. The last page of
            // a 3-page file is index 2.
            var pageNumber = settingsModel.IsOnLastPage? pagesCount - 1 : settingsModel.PageNumber - 1;

            // The start point is computed once and then mutated in the loop below.
            var startPosition = settingsModel.CalculateFirstPosition(stampCreator.GetPageSize(pageNumber));

            var xOffset = XUnit.FromMillimeter(settingsModel.OffsetPreviousX);
            var yOffset = XUnit.FromMillimeter(settingsModel.OffsetPreviousY);
            foreach (var certInfo in certInfoList)
            {
                var stampPosition = _fileStampProvider.GetStampPosition(context, certInfo.Id);
                var type = GetStampType(certInfo, settingsModel);
                stampCreator.AddStamp(pageNumber, certInfo, stampPosition ?? startPosition, _stampSize, type);

                // Сдвигает следующую по порядку метку на заданное количество точек
                if (stampPosition == null)
                {
                    // Only stamps without a saved position move the start point, so saved stamps
                    // leave no gap. With the default offsets of 0 and 30 mm, each unsaved stamp
                    // lands about 85 points further down than the one before.
                    startPosition.X += xOffset.Point;
                    startPosition.Y += yOffset.Point;
                }
            }
            // The stamped document replaces the input stream's contents. Any early return above
            // leaves the stream untouched.
            stampCreator.SaveStamps();
        }

        public bool CanAddStamps(PdfDocumentContext context)
        {
            if (context?.Document == null)
                return false;
            var filesSnapshot = Utils.GetFilesSnapshot(context);
            if (filesSnapshot == null)
                return false;
            // True when any signature request has at least one sign and its last sign type is
            // neither CAdES_BES nor NA.
            return filesSnapshot.Files.SelectMany(x => x.SignatureRequests)
                .Where(y => y.Signs.Any())
                .Where(x => x.LastSignCadesType != CadesType.CAdES_BES && x.LastSignCadesType != CadesType.NA).Any();
        }

        public void OnStampPositionChanged(StampPositionArgs args)
        {
            _fileStampProvider.UpdateStampPosition(args);
        }
        
        private StampType GetStampType(CertificateInfo certificateInfo, SettingsModel settingsModel)
        {
            // The role is compared ignoring case under the current culture. A null role always
            // gives a signature stamp.
            var isIntoProduction = certificateInfo.SignerRole != null 
                                   && certificateInfo.SignerRole.Equals(settingsModel.IntoProductionRole, StringComparison.CurrentCultureIgnoreCase);
            
            return isIntoProduction ? StampType.IntoProduction : StampType.Signature;
        }
    }
}
