/*
 * Keeps the signature rows for one document and signs the rows that are checked and not yet
 * signed, using one certificate. SignInternal hands the signing to the settings object, copies
 * each returned row onto the entry in Signatures with the same SignId, then reads the signatures
 * back from the document context's Signatures stream. Errors are translated:
 * CertificateNotFoundException passes through, one cryptographic HRESULT still returns the
 * exported signatures, and any other failure becomes a SignatureException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Signatures
{
    internal class XpsSignatureManager
    {
        private readonly IXpsSignatureSettings _settings;
        private readonly DocumentContext _documentContext;

        /// <summary>
        /// Starts empty; SignInternal updates its entries in place, matching them by SignId.
        /// </summary>
        public Collection<SignatureDisplayParams> Signatures { get; protected set; }

        public IXpsSignatureSettings Settings
        {
            get { return _settings; }
        }

        public XpsSignatureManager(IXpsSignatureSettings settings, DocumentContext context)
        {
            _settings = settings;
            _documentContext = context;
            Signatures = new Collection<SignatureDisplayParams>();
        }

        public IList<DigitalSignature> SignInternal(INObject document, X509Certificate2 certificate, bool actualizeSignatures)
        {
            try
            {
                // Only rows that are checked and not yet signed are passed on; if there are none,
                // SignAs receives an empty list.
                var signaturesToSign = FilterUnchecked(Signatures);
                var signed = _settings.SignAs(document, signaturesToSign, _documentContext, certificate, actualizeSignatures);
                foreach (var sp in signed)
                {
                    // Single throws if no row, or more than one row, has the returned SignId, so
                    // SignIds in Signatures must be unique and must include every returned row.
                    Signatures.Single(p => p.SignId.Equals(sp.SignId)).Assign(sp);
                }
                // The signatures are read from the Signatures-area stream after signing has
                // written to it.
                return ExportFromXps(_documentContext.GetStream(DocumentUsageArea.Signatures));
            }
            catch (CertificateNotFoundException)
            {
                throw;
            }
            catch (CryptographicException e)
            {
                // For a cryptographic failure carrying this HRESULT the method does not fail; it
                // returns whatever signatures the stream already holds.
                if (((uint) System.Runtime.InteropServices.Marshal.GetHRForException(e)).Equals(0x8010006E))
                {
                    return ExportFromXps(_documentContext.GetStream(DocumentUsageArea.Signatures));
                }

                throw;
            }
            catch (Exception e)
            {
                // Other failures are sorted by HRESULT. Two codes give specific messages with the
                // extra flag set to true, and anything else gets a general message; the original
                // exception is always kept as the inner exception.
                var result = (uint) System.Runtime.InteropServices.Marshal.GetHRForException(e);
                if (result.Equals(0x80131515))
                    throw new SignatureException("The algorithm is not supported by the certificate, may not set crypto provider", e, true);
                if (result.Equals(0x80131940))
                    throw new SignatureException("No root certificate", e, true);
                throw new SignatureException("Document was not signed due to internal error", e);
            }
        }

        private IList<DigitalSignature> ExportFromXps(Stream xpsStream)
        {
            // Opened read-only; the package is disposed once the signatures have been extracted.
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                return XpsSignatureUtils.GetDigitalSignatures(package);
                
        }

        /// <summary>
        /// Returns a new list of the rows with IsChecked true and IsSigned false.
        /// </summary>
        private IList<SignatureDisplayParams> FilterUnchecked(Collection<SignatureDisplayParams> signatures)
        {
            return signatures.Where(s=>s.IsChecked && !s.IsSigned).ToList();
        }
    }
}
