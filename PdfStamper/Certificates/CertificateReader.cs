/*
 * Collects certificate details for the signatures attached to a document's file snapshot. For each
 * signature request that has signs, it takes the last sign id, finds the matching file and
 * downloads it. It then reads the content as Base64 text holding CMS signed data, and yields one
 * record per certificate that matches each signer. When a signer carries a timestamp token with a
 * certificate, that certificate's validity dates replace the signer certificate's dates.
 */
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PdfStamper.Certificates
{
    class CertificateReader
    {
        private readonly IFileLoader _fileLoader;

        public CertificateReader(IFileLoader fileLoader)
        {
            _fileLoader = fileLoader;
        }

        public IEnumerable<CertificateInfo> GetCertificateInfoList(PdfDocumentContext context)
        {
            var snapshot = Utils.GetFilesSnapshot(context);

            if (snapshot == null)
            {
                return Array.Empty<CertificateInfo>();
            }

            var files = snapshot.Files;

            // Flattens the requests of every file and keeps only those with at least one sign.
            var signatures = files.SelectMany(x => x.SignatureRequests)
                .Where(y => y.Signs.Any())
                .ToList();

            if (!signatures.Any())
            {
                return Array.Empty<CertificateInfo>();
            }

            var list = new List<CertificateInfo>();

            foreach (var signature in signatures)
            {
                // Only the last sign id is used, so earlier signs of the same request are ignored.
                var signFileId = signature.Signs.LastOrDefault();

                if (string.IsNullOrEmpty(signFileId))
                {
                    continue;
                }

                // Guid.Parse throws on text that is not a GUID, and nothing here catches it, so
                // the whole call fails.
                var file = files.FirstOrDefault(x => x.Id.Equals(Guid.Parse(signFileId)));

                if (file == null)
                {
                    continue;
                }

                var bytes = _fileLoader.Download(file.Id, file.Size);
                // LoadCertificates is a lazy iterator, and AddRange enumerates it at once, so any
                // decode or CMS parse error is raised here.
                var data = LoadCertificates(bytes, signFileId, signature.Role);

                list.AddRange(data);
            }

            return list;
        }

        private string GetCN(X509Name name)
        {
            // Uses the first CN value, or an empty string when the subject has no CN.
            return name.GetValueList(X509Name.CN).FirstOrDefault()?.ToString() ?? string.Empty;
        }

        private string GetThumbprint(X509Certificate certificate)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                var data = certificate.GetEncoded();
                var hashBytes = sha1.ComputeHash(data);

                // Bytes 0A-FF become "0AFF", so a SHA-1 hash gives 40 uppercase hex characters.
                return BitConverter.ToString(hashBytes).Replace("-", "").ToUpperInvariant();
            }
        }

        private IEnumerable<CertificateInfo> LoadCertificates(byte[] certificateData, string signId, string role)
        {
            // The file holds Base64 text, which is turned into a string with the system default
            // encoding before decoding.
            var byteData = ConvertFromBase64(certificateData);

            var cms = new CmsSignedData(byteData);
            var containerStore = cms.GetSignerInfos();

            foreach (var signer in containerStore.GetSigners())
            {
                // The signer id selects the matching certificates from the CMS store, and each
                // match yields its own record.
                var certificates = cms.GetCertificates().EnumerateMatches(signer.SignerID);

                foreach (var certificate in certificates)
                {
                    var info = new CertificateInfo
                    {
                        Id = signId,
                        SignerRole = role,
                        Subject = GetCN(certificate.SubjectDN),
                        Thumbprint = GetThumbprint(certificate),
                        ValidFrom = certificate.NotBefore.ToShortDateString(),
                        ValidTo = certificate.NotAfter.ToShortDateString()
                    };

                    var token = Asn1Helper.GetTimestampToken(signer);

                    if (token != null)
                    {
                        var tsaCertificate = Asn1Helper.GetTimeStampCertificate(token);

                        if (tsaCertificate != null)
                        {
                            // Timestamp authority dates override the signer certificate's dates.
                            info.ValidFrom = tsaCertificate.NotBefore.ToShortDateString();
                            info.ValidTo = tsaCertificate.NotAfter.ToShortDateString();
                        }
                    }

                    yield return info;
                }
            }
        }

        private byte[] ConvertFromBase64(byte[] bytes)
        {
            return Convert.FromBase64String(Encoding.Default.GetString(bytes));
        }
    }
}
