/*
 * Tests the PDF stamper that Program.Compose builds over a DocumentFolder in a temporary
 * directory. SetUp writes a two-page PDF and a base64 CMS signature file, and links them through a
 * CAdES-T signature request. Each test reads them through a PdfDocumentContext loaded fresh from
 * disk. The tests cover when stamping is offered and the two modes: Metadata adds a /Stamp
 * annotation and Content paints into the page. They also cover saved stamp positions, per-type
 * settings from settings.json, the role-dependent stamp look, and how the input stream is
 * rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using NUnit.Framework;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;
using PdfStamper.Example;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper.Tests
{
    [TestFixture]
    public class PdfStamperTests
    {
        private string _folder;
        private DocumentFolder _documentFolder;
        private Document _document;
        private IPdfStamper _stamper;
        private string _signId;

        [SetUp]
        public void SetUp()
        {
            // A unique folder for each test; TearDown deletes it recursively.
            _folder = Path.Combine(Path.GetTempPath(), "stamper-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(_folder, "files"));
            _documentFolder = new DocumentFolder(_folder);
            var signFileId = Guid.NewGuid();
            // The signature file's id as a string is what the request's Signs list holds, and it
            // becomes the stamp annotation's /NM and the saved position file's name.
            _signId = signFileId.ToString();
            _document = new Document
            {
                Id = Guid.NewGuid().ToString(), TypeName = "drawing", Version = new DateTime(2026, 12, 1, 10, 0, 0, 123),
                Files =
                {
                    new DocumentFile { Id = Guid.NewGuid(), Name = "doc.pdf", SignatureRequests =
                    {
                        new SignatureRequest { Role = "Автор", Signs = { _signId }, LastSignCadesType = CadesType.CAdES_T }
                    } },
                    new DocumentFile { Id = signFileId, Name = "doc.pdf.sig" }
                }
            };
            // The signature file holds the base64 text of the CMS signature, not its raw bytes.
            File.WriteAllText(_documentFolder.FilePath(signFileId), Convert.ToBase64String(MakeSignature("Иванов И. И.")));
            File.WriteAllBytes(_documentFolder.FilePath(_document.Files[0].Id), MakePdf(2));
            _documentFolder.Save(_document);
            _stamper = Program.Compose(_documentFolder);
        }

        [TearDown]
        public void TearDown() => Directory.Delete(_folder, true);

        /// <summary>
        /// Reloads the document each time, so the role, CAdES type and position files that tests
        /// save are seen.
        /// </summary>
        private PdfDocumentContext Context() => new() { Document = _documentFolder.Load(), Version = _document.Version };

        private static byte[] MakePdf(int pages)
        {
            using var document = new PdfDocument();
            for (var i = 0; i < pages; i++)
                document.AddPage();
            using var stream = new MemoryStream();
            // false keeps the stream open so ToArray can read it after saving.
            document.Save(stream, false);
            return stream.ToArray();
        }

        private static byte[] MakeSignature(string subject, bool timestamped = false)
        {
            var keyGenerator = new RsaKeyPairGenerator();
            // A 1024-bit key keeps key generation fast; the certificate is self-signed, with the
            // issuer equal to the subject.
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            var keys = keyGenerator.GenerateKeyPair();
            var certificateGenerator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=" + subject);
            certificateGenerator.SetSerialNumber(BigInteger.One);
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificateGenerator.SetPublicKey(keys.Public);
            var certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(keys.Private, certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { certificate }));
            // false produces a detached signature: the bytes 1, 2, 3 are signed but not embedded.
            var signed = generator.Generate(new CmsProcessableByteArray(new byte[] { 1, 2, 3 }), false);
            if (!timestamped)
                return signed.GetEncoded();

            // A timestamp token as a time-stamping authority issues it, with no unsigned attributes of its own.
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            // The same generator and key pair now produce a certificate that also carries the
            // critical time-stamping extended key usage.
            var tsaCertificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private));
            var signer = signed.GetSignerInfos().GetSigners().Single();
            // The timestamp request imprints the SHA-256 digest of the signer's signature value,
            // as a signature timestamp does.
            var request = new TimeStampRequestGenerator().Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", signer.GetSignature()));
            var token = new TimeStampTokenGenerator(keys.Private, tsaCertificate, TspAlgorithms.Sha256, "1.2.3").Generate(request, BigInteger.One, DateTime.UtcNow);
            // The token is added as the signature-time-stamp unsigned attribute, and the signed
            // data is rebuilt around the replaced signer.
            var attribute = new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(token.GetEncoded())));
            var stamped = SignerInformation.ReplaceUnsignedAttributes(signer, new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(attribute)));
            return CmsSignedData.ReplaceSigners(signed, new SignerInformationStore(stamped)).GetEncoded();
        }

        /// <summary>
        /// Writes a fresh two-page PDF into a stream and rewinds it before stamping and again
        /// before reopening the result.
        /// </summary>
        private PdfDocument Stamp(PdfStamperMode mode)
        {
            var stream = new MemoryStream();
            stream.Write(MakePdf(2));
            stream.Position = 0;
            _stamper.AddStamps(stream, mode, Context());
            stream.Position = 0;
            return PdfReader.Open(stream, PdfDocumentOpenMode.Import);
        }

        private static IEnumerable<PdfDictionary> Annotations(PdfPage page) =>
            page.Elements.GetArray("/Annots")?.Elements.Select(x => ((PdfReference)x).Value as PdfDictionary) ?? Enumerable.Empty<PdfDictionary>();

        private void WriteSettings(object settings) =>
            File.WriteAllText(Path.Combine(_folder, "settings.json"), JsonConvert.SerializeObject(new[] { settings }));

        [Test]
        public void CanAddStamps_is_true_for_a_signed_request()
        {
            Assert.That(_stamper.CanAddStamps(Context()), Is.True);
            // An empty context carries no document, so nothing is offered.
            Assert.That(_stamper.CanAddStamps(new PdfDocumentContext()), Is.False);
        }

        [TestCase(CadesType.CAdES_BES)]
        [TestCase(CadesType.NA)]
        public void CanAddStamps_does_not_offer_weak_signatures(CadesType type)
        {
            _document.Files[0].SignatureRequests[0].LastSignCadesType = type;
            _documentFolder.Save(_document);
            Assert.That(_stamper.CanAddStamps(Context()), Is.False);
        }

        [Test]
        public void Metadata_mode_adds_a_stamp_annotation_named_by_the_signature()
        {
            var pdf = Stamp(PdfStamperMode.Metadata);

            // With no settings the stamp lands on the second page only, and the first page stays
            // without annotations.
            var stamp = Annotations(pdf.Pages[1]).Single();
            Assert.That(stamp.Elements.GetName("/Subtype"), Is.EqualTo("/Stamp"));
            Assert.That(stamp.Elements.GetString("/NM"), Is.EqualTo(_signId));
            // /N is the normal appearance stream of the annotation.
            Assert.That(stamp.Elements.GetDictionary("/AP").Elements.ContainsKey("/N"), Is.True);
            Assert.That(Annotations(pdf.Pages[0]), Is.Empty);
        }

        [Test]
        public void A_timestamped_signature_is_stamped()
        {
            File.WriteAllText(_documentFolder.FilePath(Guid.Parse(_signId)), Convert.ToBase64String(MakeSignature("Иванов И. И.", true)));

            Assert.That(Annotations(Stamp(PdfStamperMode.Metadata).Pages[1]).Count(), Is.EqualTo(1));
        }

        [Test]
        public void Content_mode_paints_into_the_page()
        {
            var plain = PdfReader.Open(new MemoryStream(MakePdf(2)), PdfDocumentOpenMode.Import);
            var pdf = Stamp(PdfStamperMode.Content);

            Assert.That(Annotations(pdf.Pages[1]), Is.Empty);
            // Content mode adds content streams and a font resource instead of an annotation.
            Assert.That(pdf.Pages[1].Contents.Elements.Count, Is.GreaterThan(plain.Pages[1].Contents.Elements.Count));
            Assert.That(pdf.Pages[1].Resources.Elements.GetDictionary("/Font"), Is.Not.Null);
        }

        [Test]
        public void A_saved_position_is_added_then_replaced_and_used_by_the_next_stamping()
        {
            // Two calls for the same stamp: Single below shows they leave one "<id>.stamp.sys"
            // file, which holds the second position.
            _stamper.OnStampPositionChanged(new StampPositionArgs { Context = Context(), StampId = _signId, X = 10, Y = 20 });
            _stamper.OnStampPositionChanged(new StampPositionArgs { Context = Context(), StampId = _signId, X = 100, Y = 200 });

            var saved = _documentFolder.Load().Files.Single(x => x.Name == _signId + ".stamp.sys");
            Assert.That(File.ReadAllText(_documentFolder.FilePath(saved.Id)), Does.Contain("200"));
            var pdf = Stamp(PdfStamperMode.Metadata);
            var rect = Annotations(pdf.Pages[1]).Single().Elements.GetRectangle("/Rect");
            Assert.That(rect.X1, Is.EqualTo(100).Within(0.01));
            // Y is measured from the page top: in PDF space, with the origin at bottom left, the
            // top edge lies at height − 200.
            Assert.That(rect.Y2, Is.EqualTo(pdf.Pages[1].Height.Point - 200).Within(0.01));
        }

        [Test]
        public void Settings_apply_to_their_type_only()
        {
            // LeftTop with a 10 mm offset places the left edge at 10 mm, about 28.35 pt, on page
            // 1.
            WriteSettings(new { TypeName = "drawing", StampHeader = "h", Position = "LeftTop", OffsetX = 10, OffsetY = 10, PageNumber = 1 });
            var rect = Annotations(Stamp(PdfStamperMode.Metadata).Pages[0]).Single().Elements.GetRectangle("/Rect");
            Assert.That(rect.X1, Is.EqualTo(XUnit.FromMillimeter(10).Point).Within(0.01));

            // For another type the settings do not apply, and the default places the stamp on page
            // 2 with its left edge at 70 mm and its top edge 125 mm above the page bottom.
            _document.TypeName = "other";
            _documentFolder.Save(_document);
            var pdf = Stamp(PdfStamperMode.Metadata);
            rect = Annotations(pdf.Pages[1]).Single().Elements.GetRectangle("/Rect");
            Assert.That(rect.X1, Is.EqualTo(XUnit.FromMillimeter(70).Point).Within(0.01));
            Assert.That(rect.Y2, Is.EqualTo(XUnit.FromMillimeter(125).Point).Within(0.01));
        }

        [Test]
        public void The_into_production_role_gets_the_other_stamp()
        {
            // The ordinary stamp's appearance holds an /XObject resource, which the other stamp
            // lacks.
            static bool HasLogo(PdfDocument pdf) => Annotations(pdf.Pages[1]).Single().Elements.GetDictionary("/AP")
                .Elements.GetDictionary("/N").Elements.GetDictionary("/Resources").Elements.ContainsKey("/XObject");

            Assert.That(HasLogo(Stamp(PdfStamperMode.Metadata)), Is.True);
            _document.Files[0].SignatureRequests[0].Role = "в производство РАБОТ";
            _documentFolder.Save(_document);
            Assert.That(HasLogo(Stamp(PdfStamperMode.Metadata)), Is.False);
        }

        [Test]
        public void A_fixed_page_beyond_the_last_one_stamps_nothing()
        {
            // A fixed page 3 on a two-page document.
            WriteSettings(new { TypeName = "drawing", StampHeader = "h", PageNumber = 3 });
            var original = MakePdf(2);
            var stream = new MemoryStream(original);
            _stamper.AddStamps(stream, PdfStamperMode.Content, Context());
            // The stream is left byte for byte as it was.
            Assert.That(stream.ToArray(), Is.EqualTo(original));
        }

        [Test]
        public void A_stamped_document_shorter_than_its_original_leaves_no_old_bytes()
        {
            // A long comment before the cross-reference table, which the stamped output drops.
            var text = Encoding.Latin1.GetString(MakePdf(2));
            var xref = text.LastIndexOf("xref\n0 ");
            var padding = "%" + new string('x', 60000) + "\n";
            var startxref = text.LastIndexOf("startxref\n") + "startxref\n".Length;
            var original = Encoding.Latin1.GetBytes(text[..xref] + padding + text[xref..startxref] + (xref + padding.Length) + "\n%%EOF\n");
            var stream = new MemoryStream();
            stream.Write(original);
            stream.Position = 0;

            _stamper.AddStamps(stream, PdfStamperMode.Metadata, Context());

            // A shorter result shows that the stream was cut to the new length and holds no
            // trailing bytes of the original.
            Assert.That(stream.Length, Is.LessThan(original.Length));
            stream.Position = 0;
            Assert.That(Annotations(PdfReader.Open(stream, PdfDocumentOpenMode.Import).Pages[1]).Count(), Is.EqualTo(1));
        }
    }
}
