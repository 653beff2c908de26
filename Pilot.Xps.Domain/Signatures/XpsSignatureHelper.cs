/*
 * Static operations that each open an XPS stream as a read-write package and dispose it before
 * returning. One adds signature definitions, one signs the package with previously exported
 * signatures, and one signs each requested spot with a single certificate. SignRequests replaces
 * the package's existing signatures and returns one display row per request, built from the
 * signature it has just created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Signatures
{
    internal static class XpsSignatureHelper
    {
        public static void AddDefinitions(IList<XpsSignatureDefinition> signatureDefinitions, Stream xpsStream)
        {
            // An empty list returns before the package is opened, so the stream is left untouched.
            if (signatureDefinitions.Count == 0)
                return;
            using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                using (XpsDocument xpsDoc = new XpsDocument(package))
                {
                    XpsSignatureUtils.AddDefinitions(xpsDoc, signatureDefinitions.ToArray());
                }
            }
        }

        public static SignResult MergeDigitalSignatures(IList<DigitalSignature> digitalSignatures, Stream xpsStream)
        {
            // An empty list returns ObjectHasNoSignatures without opening the package.
            if (digitalSignatures.Count == 0)
                return SignResult.ObjectHasNoSignatures;
            using (Package package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
            {
                // Disposing the package after SignPackage returns closes it, which flushes its
                // changes to the stream.
                return XpsSignatureUtils.SignPackage(package, digitalSignatures);
            }
        }

        public static Collection<SignatureDisplayParams> SignRequests(INObject obj,
            IList<SignatureDisplayParams> signatureDisplayParams, Stream xpsStream, X509Certificate2 cert, IPilotSignatureProxy proxy)
        {
            var results = new Collection<SignatureDisplayParams>();
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.ReadWrite))
                {
                    using (XpsDocument xpsDoc = new XpsDocument(package))
                    {
                        var packageManager = new PackageDigitalSignatureManager(package);
                        // All existing package signatures are removed first, so after the loop the
                        // package holds only the signatures made here.
                        packageManager.RemoveAllSignatures();

                        foreach (var sign in signatureDisplayParams)
                        {
                            // Signs with the certificate embedded and no part-altering
                            // restrictions; a request whose SignId is null uses Guid.Empty as the
                            // signature id.
                            var sig = xpsDoc.SignDigitally(cert, true, XpsDigSigPartAlteringRestrictions.None,
                                sign.SignId.GetValueOrDefault());
                            // This definition gets a new spot id and serves only to pass the
                            // requested signer to the proxy when the displayed name is built.
                            var def = new XpsSignatureDefinition
                            {
                                SpotId = Guid.NewGuid(),
                                RequestedSigner = sign.SignerName,
                            };
                            // The DNS-name form of the signer certificate's subject goes to the
                            // proxy, together with an empty position.
                            var name = new X509Certificate2(sig.SignerCertificate).GetNameInfo(X509NameType.DnsName,false);
                            // The row keeps the request's SignId, not def's spot id. IsValid is
                            // true only when the new signature verifies as Success, and SignDate
                            // is local time in the short general "g" format.
                            results.Add(new SignatureDisplayParams
                            {
                                SignId = sign.SignId,
                                Certificate = sig.SignerCertificate,
                                IsSigned = true,
                                IsChecking = true,
                                CanUserSign = false,
                                IsValid = sig.Verify() == VerifyResult.Success,
                                RequestedSigner = sign.SignerName,
                                SignerId = sign.SignerId,
                                SignDate = sig.SigningTime.ToLocalTime().ToString("g"),
                                SignerName = proxy.GetPersonTitleForSignature(obj, def, name, "")
                            });
                        }
                    }
                }
            return results;
        }
    }
}
