/*
 * Copies package digital signatures between an XPS package and standalone in-memory packages,
 * reads signature ids and definitions, and derives ids and signer positions. GetDigitalSignatures
 * exports one package per signature, and SignPackage merges such packages back and verifies the
 * result. Both go through CopyPart, which never overwrites a part the target already holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Xps.Packaging;
using System.Xml;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Signatures
{
    /// <summary>
    /// Moves package signatures in and out of XPS documents: each signature travels as a small
    /// package of its own that holds only the signature's parts (origin, signature, certificate).
    /// </summary>
    internal static class XpsSignatureUtils
    {
        /// <summary>
        /// Only parts under this folder, compared case-insensitively, are copied back from an
        /// exported package.
        /// </summary>
        private const string SignaturePartsFolder = "/package/services/digital-signature/";
        /// <summary>
        /// Accepts 32 hex digits with or without hyphens between the groups, so both the hyphenated
        /// and the "N" forms of a Guid match.
        /// </summary>
        private static readonly Regex GuidPattern = new Regex("[0-9a-fA-F]{8}-?([0-9a-fA-F]{4}-?){3}[0-9a-fA-F]{12}");
        /// <summary>
        /// The key must follow the start or a comma directly, apart from spaces, so keys such as ST
        /// never match. The value is either a quoted string with doubled quotes inside or the text
        /// up to the next comma.
        /// </summary>
        private static readonly Regex TitlePattern = new Regex(@"(?:^|,)\s*(?:T|TITLE|OID\.2\.5\.4\.12)=(""(?:[^""]|"""")*""|[^,]*)", RegexOptions.IgnoreCase);

        public static Guid GetSignatureId(Package package)
        {
            // Only the first signature is read. Its id is unescaped with XmlConvert.DecodeName and
            // the first Guid-like run in it is parsed. No signature or no match gives Guid.Empty.
            var signature = new PackageDigitalSignatureManager(package).Signatures.FirstOrDefault();
            var match = GuidPattern.Match(XmlConvert.DecodeName(signature?.Signature?.Id ?? string.Empty));
            return match.Success ? Guid.Parse(match.Value) : Guid.Empty;
        }

        public static IList<XpsSignatureDefinition> GetSignatureDefinitions(XpsDocument xpsDocument)
        {
            // Fixed documents without definitions are skipped instead of failing.
            return xpsDocument.FixedDocumentSequenceReader.FixedDocuments
                .Where(d => d.SignatureDefinitions != null)
                .SelectMany(d => d.SignatureDefinitions)
                .ToList();
        }

        /// <summary>
        /// Adds the definitions to the first fixed document, skipping spots it already has.
        /// </summary>
        public static void AddDefinitions(XpsDocument xpsDocument, XpsSignatureDefinition[] definitions)
        {
            // The document must hold at least one fixed document; First throws otherwise.
            var fixedDocument = xpsDocument.FixedDocumentSequenceReader.FixedDocuments.First();
            // Spots of every fixed document count as existing, and each added spot joins the list,
            // so a spot repeated within the array is added once.
            var existing = GetSignatureDefinitions(xpsDocument).Select(d => d.SpotId).ToList();
            var added = false;
            foreach (var definition in definitions.Where(d => !existing.Contains(d.SpotId)))
            {
                fixedDocument.AddSignatureDefinition(definition);
                existing.Add(definition.SpotId);
                added = true;
            }
            // Committed only when something was added.
            if (added)
                fixedDocument.CommitSignatureDefinition();
        }

        /// <summary>
        /// Exports every signature of the package to a small package of its own.
        /// </summary>
        public static IList<DigitalSignature> GetDigitalSignatures(Package package)
        {
            var result = new List<DigitalSignature>();
            foreach (var signature in new PackageDigitalSignatureManager(package).Signatures)
            {
                using (var stream = new MemoryStream())
                {
                    using (var target = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // The package must have a signature-origin relationship, and only the
                        // first one is used.
                        var origin = package.GetRelationshipsByType(PackageDigitalSignatureManager.SignatureOriginRelationshipType).First();
                        target.CreateRelationship(origin.TargetUri, origin.TargetMode, origin.RelationshipType, origin.Id);
                        var originPart = package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), origin.TargetUri));
                        // The origin part keeps only its relationship to this signature's part, so
                        // each exported package carries exactly one signature.
                        CopyPart(originPart, target, r => PackUriHelper.ResolvePartUri(originPart.Uri, r.TargetUri) == signature.SignaturePart.Uri);
                        CopyPart(signature.SignaturePart, target, r => true);
                        // Every part the signature part refers to, such as its certificate, is
                        // copied along with all of its own relationships.
                        foreach (var certificate in signature.SignaturePart.GetRelationships())
                            CopyPart(package.GetPart(PackUriHelper.ResolvePartUri(signature.SignaturePart.Uri, certificate.TargetUri)), target, r => true);
                    }
                    // The bytes are read after the inner using has disposed the target, because
                    // closing the package is what writes it out to the stream. Reading earlier
                    // would miss data.
                    result.Add(new DigitalSignature(stream.ToArray()));
                }
            }
            return result;
        }

        /// <summary>
        /// Puts exported signatures back into the package and checks each against its content.
        /// </summary>
        public static SignResult SignPackage(Package package, IList<DigitalSignature> digitalSignatures)
        {
            // Null or empty input returns before the package is touched.
            if (digitalSignatures == null || digitalSignatures.Count == 0)
                return SignResult.ObjectHasNoSignatures;

            foreach (var digitalSignature in digitalSignatures)
            {
                using (var stream = new MemoryStream(digitalSignature.Data))
                using (var source = Package.Open(stream, FileMode.Open, FileAccess.Read))
                {
                    foreach (var relationship in source.GetRelationships())
                    {
                        // A package-level relationship is created only when none of that type
                        // exists yet, so one shared by all exports is added once.
                        if (!package.GetRelationshipsByType(relationship.RelationshipType).Any())
                            package.CreateRelationship(relationship.TargetUri, relationship.TargetMode, relationship.RelationshipType, relationship.Id);
                    }
                    // Relationship parts are skipped because CopyPart recreates the relationships
                    // itself. Parts already present are kept and only gain the relationships they
                    // lack.
                    foreach (var part in source.GetParts().Where(p => p.Uri.OriginalString.StartsWith(SignaturePartsFolder, StringComparison.OrdinalIgnoreCase) && !PackUriHelper.IsRelationshipPartUri(p.Uri)))
                        CopyPart(part, package, r => true);
                }
            }

            var manager = new PackageDigitalSignatureManager(package);
            // The count covers every signature in the package, including any it held before the
            // merge.
            if (manager.Signatures.Count < digitalSignatures.Count)
                return SignResult.SignatureNotMerged;
            // VerifySignatures(false) checks every signature instead of stopping at the first
            // failure, and any failure gives InvalidSignature.
            return manager.VerifySignatures(false) == VerifyResult.Success ? SignResult.SignedSuccessfully : SignResult.InvalidSignature;
        }

        public static bool IsResultOk(SignResult result)
        {
            // Having no signatures also counts as success.
            return result == SignResult.SignedSuccessfully || result == SignResult.ObjectHasNoSignatures;
        }

        /// <summary>
        /// The id of an org unit of one database as a Guid: the same for the same pair, different
        /// for another database.
        /// </summary>
        public static Guid Id2Guid(Guid databaseId, int id)
        {
            // The id's bytes are XORed into the last four bytes of the database Guid. Example: id
            // 1 gives 01 00 00 00 on a little-endian machine, so only the thirteenth byte changes,
            // by one bit. Applying the same id twice restores the original Guid.
            var bytes = databaseId.ToByteArray();
            var idBytes = BitConverter.GetBytes(id);
            for (var i = 0; i < idBytes.Length; i++)
                bytes[bytes.Length - idBytes.Length + i] ^= idBytes[i];
            return new Guid(bytes);
        }

        /// <summary>
        /// The signer's position: the title (T) of the certificate's subject, or an empty string.
        /// </summary>
        public static string GetPositionFromCertificate(string subject)
        {
            // Only the first title in the subject is used, and a null subject gives an empty
            // string.
            var match = TitlePattern.Match(subject ?? string.Empty);
            if (!match.Success)
                return string.Empty;
            var value = match.Groups[1].Value.Trim();
            // Example: T="Head, Dept" matches as a whole through the quoted branch despite its
            // comma, and stripping the quotes gives Head, Dept. A doubled quote inside becomes a
            // single one, and a lone quote is left as it is.
            if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                value = value.Substring(1, value.Length - 2).Replace("\"\"", "\"");
            return value;
        }

        /// <summary>
        /// Copies a part and the relationships that the filter keeps, if the target lacks the part.
        /// </summary>
        private static void CopyPart(PackagePart part, Package target, Func<PackageRelationship, bool> keepRelationship)
        {
            PackagePart copy;
            // An existing part is reused as it is; its content is not replaced.
            if (target.PartExists(part.Uri))
            {
                copy = target.GetPart(part.Uri);
            }
            else
            {
                // The copy keeps the part's Uri, content type and compression option.
                copy = target.CreatePart(part.Uri, part.ContentType, part.CompressionOption);
                using (var from = part.GetStream(FileMode.Open, FileAccess.Read))
                using (var to = copy.GetStream(FileMode.Create, FileAccess.Write))
                    from.CopyTo(to);
            }
            foreach (var relationship in part.GetRelationships().Where(keepRelationship))
            {
                // Relationships are matched by id, so copying the same part again adds only the
                // ones the copy lacks.
                if (!copy.RelationshipExists(relationship.Id))
                    copy.CreateRelationship(relationship.TargetUri, relationship.TargetMode, relationship.RelationshipType, relationship.Id);
            }
        }
    }
}
