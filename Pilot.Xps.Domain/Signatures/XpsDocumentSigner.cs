/*
 * Signs the XPS body of a document's actual file snapshot and stores each resulting signature as a
 * file on the document. It also reads back the signatures of any snapshot. Both paths download the
 * XPS body, open it in a document context and run the signature builder through the STA-thread
 * helper, which hands the result back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Pilot.Xps.Domain.Context;
using Pilot.Xps.Domain.Tools;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Signatures
{
    /// <summary>
    /// Signs a document's XPS for the given positions and saves the resulting signatures to the
    /// document as signature files, which the next merge picks up.
    /// </summary>
    public class XpsDocumentSigner : IXpsDocumentSigner
    {
        private readonly IModifierBackend _backend;
        private readonly IFileLoader _fileLoader;

        public XpsDocumentSigner(IModifierBackend backend, IFileLoader fileLoader)
        {
            _backend = backend;
            _fileLoader = fileLoader;
        }

        public void SignDocumentWithCertificate(INObject document, IEnumerable<int> positionIds, X509Certificate2 certificate)
        {
            // Parts come from the actual snapshot only, so older snapshots are never signed.
            var partLoader = new XpsPartLoader(document.ActualFileSnapshot.Files.ToList(), _fileLoader);
            var signatures = ThreadExtensions.RunInStaThreadWithResult(() =>
            {
                // The context is disposed inside the helper's delegate, before the signatures
                // leave it.
                using (var context = new DocumentContext(new MemoryStream(GetXpsBody(partLoader))))
                    return new SignatureBuilder(_backend, partLoader)
                        .BuildSignatureWithRequestForAllPositions(context, document, positionIds, certificate);
            });

            // All files and sign marks go into one modifier that is applied once after the loop,
            // so the signatures are stored together.
            var modifier = _backend.NewModifier();
            var builder = modifier.EditObject(document.Id);
            foreach (var signature in signatures)
            {
                var spotId = signature.SpotId;
                // Each spot gets one file named by the prefix and the spot id, so signing the same
                // spot again replaces its file instead of adding another.
                var fileName = FileExtensionHelper.DigitalSignaturePrefix + spotId;
                using (var stream = signature.Serialize())
                    builder.AddOrReplaceFile(new DocumentInfo(fileName, stream.ReadFully()), fileName, _backend.FileStorage);
                builder.SetSign(spotId, fileName);
            }
            modifier.Apply();
        }

        public IList<XpsDigitalSignature> GetSignatures(INObject document)
        {
            // Passing the actual snapshot's creation time makes the lookup below pick the actual
            // snapshot.
            return GetSignatures(document, document.ActualFileSnapshot.Created);
        }

        public IList<XpsDigitalSignature> GetSignatures(INObject document, DateTime snapshotDateTime)
        {
            // The actual snapshot is checked before the previous ones, and the first with exactly
            // that creation time wins.
            var snapshot = new[] { document.ActualFileSnapshot }.Concat(document.PreviousFileSnapshots)
                .FirstOrDefault(s => s.Created == snapshotDateTime);
            // An unknown time gives an empty list, not an error.
            if (snapshot == null)
                return new List<XpsDigitalSignature>();

            var files = snapshot.Files.ToList();
            var partLoader = new XpsPartLoader(files, _fileLoader);
            return ThreadExtensions.RunInStaThreadWithResult(() =>
            {
                // Builder results are copied into plain transfer objects; a missing certificate
                // becomes null raw data.
                using (var context = new DocumentContext(new MemoryStream(GetXpsBody(partLoader))))
                    return new SignatureBuilder(_backend, partLoader).BuildSignatures(context, files)
                        .Select(p => new XpsDigitalSignature
                        {
                            Id = p.SignId,
                            SignerId = p.SignerId,
                            SignerName = p.SignerName,
                            RequestedSigner = p.RequestedSigner,
                            Role = p.Role,
                            SignDate = p.SignDate,
                            Certificate = p.Certificate?.GetRawCertData(),
                            IsSigned = p.IsSigned,
                            IsValid = p.IsValid,
                            IsCertificateValid = p.IsCertificateValid,
                            IsAdditional = p.IsAdditional
                        }).ToList();
            });
        }

        private static byte[] GetXpsBody(XpsPartLoader partLoader)
        {
            // A snapshot without an XPS body throws SignatureException rather than yielding empty
            // signatures.
            return partLoader.DownloadXpsBody() ?? throw new SignatureException("The document has no XPS file");
        }
    }
}
