/*
 * Reads the signature spots and signatures of an XPS package into display rows, and signs the
 * requested spots through XpsSignatureHelper. Both GetSignatureDisplayParams overloads open the
 * package read-only. Each signature definition is paired with the package signature whose Id
 * equals its SpotId: a matched spot becomes a signed row, an unmatched spot becomes an unsigned
 * row, and signatures left without a definition are appended at the end. Names, signer ids and
 * permission to sign come from the proxy, queried either by document object or by file list.
 * SignAs writes through a stream taken from the document context and registers that stream after
 * signing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.Signatures
{
    internal class XpsSignatureSettings : IXpsSignatureSettings
    {
        private readonly IPilotSignatureProxy _proxy;

        public XpsSignatureSettings(IPilotSignatureProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Builds rows for one document object. Any failure inside, including opening the package,
        /// is rethrown as SignatureException with the original as the inner exception.
        /// </summary>
        public Collection<SignatureDisplayParams> GetSignatureDisplayParams(INObject document, Stream xpsStream)
        {
            try
            {
                var signatureInfoList = new Collection<SignatureDisplayParams>();
                // Read-only access, so the stream is not modified here.
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                {
                    using (XpsDocument xpsDoc = new XpsDocument(package))
                    {
                        // The definitions set the order of the result: their rows come first, in
                        // definition order.
                        var signatureDefs = XpsSignatureUtils.GetSignatureDefinitions(xpsDoc);
                        var packageManager = new PackageDigitalSignatureManager(package);

                        // Materialized into a list so that matched signatures can be removed as
                        // they are paired.
                        var xpsSignatures = packageManager.Signatures.Select(packageDigitalSignature =>
                            new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                        // One checker instance serves every signature and certificate in this
                        // call.
                        var certificateChecker = new SignatureAndCertificateChecker();
                        foreach (var sd in signatureDefs)
                        {
                            // Pairs a definition with the first signature whose Id equals its
                            // SpotId. A second signature with the same Id stays in the list and
                            // later appears as a leftover row.
                            var sign = xpsSignatures.FirstOrDefault(xpsSignature => xpsSignature.Id == sd.SpotId);
                            if (sign != null)
                            {
                                // Removing the match keeps it from being appended a second time in
                                // the leftover pass.
                                xpsSignatures.Remove(sign);
                                var cert = new X509Certificate2(sign.SignerCertificate);

                                // The position is read from the certificate subject and, with the
                                // subject's DNS-name form, passed to the proxy to build the signer
                                // name.
                                var position = XpsSignatureUtils.GetPositionFromCertificate(cert.Subject);
                                // A matched spot is shown as signed. IsValid checks the signature
                                // and IsCertificateValid checks the certificate separately, and
                                // the user cannot sign the spot again.
                                signatureInfoList.Add(new SignatureDisplayParams
                                {
                                    Certificate = cert,
                                    SignerName =
                                        _proxy.GetPersonTitleForSignature(document, sd,
                                            cert.GetNameInfo(X509NameType.DnsName, false), position),
                                    RequestedSigner = sd.RequestedSigner,
                                    SignerId = _proxy.GetSignerId(document, sd),
                                    CanUserSign = false,
                                    IsSigned = true,
                                    IsChecking = true,
                                    IsValid = certificateChecker.CheckSignature(sign),
                                    SignId = sd.SpotId,
                                    Role = sd.Intent,
                                    SignDate = sign.SigningTime.ToLocalTime().ToString("g"),
                                    IsCertificateValid = certificateChecker.CheckCertificate(cert)
                                });
                            }
                            else
                            {
                                // An unmatched spot has no certificate and is neither valid nor
                                // checked; the proxy decides whether the current user may sign it.
                                signatureInfoList.Add(new SignatureDisplayParams
                                {
                                    Certificate = null,
                                    SignerName = _proxy.GetPersonTitleForDefinition(document, sd),
                                    RequestedSigner = sd.RequestedSigner,
                                    SignerId = _proxy.GetSignerId(document, sd),
                                    CanUserSign = _proxy.CanSign(document, sd),
                                    IsSigned = false,
                                    IsValid = false,
                                    IsChecking = false,
                                    SignId = sd.SpotId,
                                    Role = sd.Intent
                                });
                            }
                        }
                        // Leftover signatures have no definition, so the proxy receives null for
                        // it, and these rows carry no RequestedSigner, SignerId or Role; SignId is
                        // the signature's own Id. Example: definitions A and B with signatures for
                        // A and C give the rows A signed, B unsigned, C signed.
                        xpsSignatures.ForEach(s =>
                        {
                            var cert = new X509Certificate2(s.SignerCertificate);
                            var position = XpsSignatureUtils.GetPositionFromCertificate(cert.Subject);
                            signatureInfoList.Add(new SignatureDisplayParams
                            {
                                Certificate = cert,
                                SignerName =
                                        _proxy.GetPersonTitleForSignature(document, null,
                                            cert.GetNameInfo(X509NameType.DnsName, false), position),
                                CanUserSign = false,
                                IsSigned = true,
                                IsChecking = true,
                                SignDate = s.SigningTime.ToLocalTime().ToString("g"),
                                IsValid = certificateChecker.CheckSignature(s),
                                IsCertificateValid = certificateChecker.CheckCertificate(cert),
                                SignId = s.Id
                            });
                        });
                    }
                }
                return signatureInfoList;
            }
            catch (System.Exception ex)
            {
                // Callers only ever see SignatureException from this method, whatever failed
                // inside.
                throw new SignatureException("Error reading signatures", ex);
            }
        }
        /// <summary>
        /// Same pairing as the overload above, but the proxy is queried by file list instead of a
        /// document object; a change to the pairing rules has to be made in both overloads to keep
        /// their rows alike.
        /// </summary>
        public Collection<SignatureDisplayParams> GetSignatureDisplayParams(IList<INFile> files, Stream xpsStream)
        {
            try
            {
                var signatureInfoList = new Collection<SignatureDisplayParams>();
                using (var package = Package.Open(xpsStream, FileMode.Open, FileAccess.Read))
                {
                    using (XpsDocument xpsDoc = new XpsDocument(package))
                    {
                        var signatureDefs = XpsSignatureUtils.GetSignatureDefinitions(xpsDoc);
                        var packageManager = new PackageDigitalSignatureManager(package);

                        var xpsSignatures = packageManager.Signatures.Select(packageDigitalSignature =>
                            new XpsDigitalSignature(packageDigitalSignature, xpsDoc)).ToList();

                        var certificateChecker = new SignatureAndCertificateChecker();
                        foreach (var sd in signatureDefs)
                        {
                            // Same first-match pairing by SpotId as for a document object.
                            var sign = xpsSignatures.FirstOrDefault(xpsSignature => xpsSignature.Id == sd.SpotId);
                            if (sign != null)
                            {
                                // Removing the match keeps it out of the leftover pass below.
                                xpsSignatures.Remove(sign);
                                var cert = new X509Certificate2(sign.SignerCertificate);

                                var position = XpsSignatureUtils.GetPositionFromCertificate(cert.Subject);
                                signatureInfoList.Add(new SignatureDisplayParams
                                {
                                    Certificate = cert,
                                    SignerName =
                                        _proxy.GetPersonTitleForSignature(files, sd,
                                            cert.GetNameInfo(X509NameType.DnsName, false), position),
                                    RequestedSigner = sd.RequestedSigner,
                                    SignerId = _proxy.GetSignerId(files, sd),
                                    CanUserSign = false,
                                    IsSigned = true,
                                    IsChecking = true,
                                    IsValid = certificateChecker.CheckSignature(sign),
                                    SignId = sd.SpotId,
                                    Role = sd.Intent,
                                    SignDate = sign.SigningTime.ToLocalTime().ToString("g"),
                                    IsCertificateValid = certificateChecker.CheckCertificate(cert)
                                });
                            }
                            else
                            {
                                // Unsigned row; the proxy decides from the file list whether the
                                // user may sign this spot.
                                signatureInfoList.Add(new SignatureDisplayParams
                                {
                                    Certificate = null,
                                    SignerName = _proxy.GetPersonTitleForDefinition(files, sd),
                                    RequestedSigner = sd.RequestedSigner,
                                    SignerId = _proxy.GetSignerId(files, sd),
                                    CanUserSign = _proxy.CanSign(files, sd),
                                    IsSigned = false,
                                    IsValid = false,
                                    IsChecking = false,
                                    SignId = sd.SpotId,
                                    Role = sd.Intent
                                });
                            }
                        }
                        // Leftover signatures are appended last, with null passed to the proxy as
                        // the definition and no RequestedSigner, SignerId or Role.
                        xpsSignatures.ForEach(s =>
                        {
                            var cert = new X509Certificate2(s.SignerCertificate);
                            var position = XpsSignatureUtils.GetPositionFromCertificate(cert.Subject);
                            signatureInfoList.Add(new SignatureDisplayParams
                            {
                                Certificate = cert,
                                SignerName =
                                        _proxy.GetPersonTitleForSignature(files, null,
                                            cert.GetNameInfo(X509NameType.DnsName, false), position),
                                CanUserSign = false,
                                IsSigned = true,
                                IsChecking = true,
                                SignDate = s.SigningTime.ToLocalTime().ToString("g"),
                                IsValid = certificateChecker.CheckSignature(s),
                                IsCertificateValid = certificateChecker.CheckCertificate(cert),
                                SignId = s.Id
                            });
                        });
                    }
                }
                return signatureInfoList;
            }
            catch (System.Exception ex)
            {
                // As in the other overload, every failure is wrapped as SignatureException with
                // the original inside.
                throw new SignatureException("Error reading signatures", ex);
            }
        }


        /// <summary>
        /// Signs the requested rows into the document's Signatures stream and returns new rows that
        /// describe the signatures made.
        /// </summary>
        public Collection<SignatureDisplayParams> SignAs(INObject document,
            IList<SignatureDisplayParams> signatureDisplayParams,
            DocumentContext context, X509Certificate2 cert, bool actualizeSignatures)
        {
            // The helper opens this stream as a read-write package, replaces its signatures, and
            // disposes the package before returning.
            var stream = context.ModifyStream(DocumentUsageArea.Signatures);
            var result = XpsSignatureHelper.SignRequests(document, signatureDisplayParams, stream, cert, _proxy);
            // Register is reached only after signing succeeds; if SignRequests throws, the
            // exception propagates and the modified stream is not registered.
            stream.Register();
            return result;
        }
    }
}
