/*
 * Tests XpsSignatureUtils and DigitalSignature. Id2Guid must give the same Guid for one database
 * and org unit pair and different Guids when either part changes. The position comes from the
 * title in a certificate subject, and a signature's data must survive a serialize and deserialize
 * round trip.
 */
using System;
using System.Linq;
using NUnit.Framework;
using Pilot.Xps.Domain.Signatures;

namespace Pilot.Xps.Domain.Tests
{
    [TestFixture]
    public class SignatureUtilsTests
    {
        private static readonly Guid DatabaseId = Guid.NewGuid();

        [Test]
        public void Signer_ids_are_fixed_per_database_and_org_unit()
        {
            var other = Guid.NewGuid();
            Assert.That(XpsSignatureUtils.Id2Guid(DatabaseId, 5), Is.EqualTo(XpsSignatureUtils.Id2Guid(DatabaseId, 5)));
            Assert.That(XpsSignatureUtils.Id2Guid(DatabaseId, 5), Is.Not.EqualTo(XpsSignatureUtils.Id2Guid(DatabaseId, 6)));
            Assert.That(XpsSignatureUtils.Id2Guid(DatabaseId, 5), Is.Not.EqualTo(XpsSignatureUtils.Id2Guid(other, 5)));
        }

        /// <summary>
        /// The title is read from a T= component or from OID.2.5.4.12=; a quoted value keeps its
        /// inner comma, and a subject with no title gives an empty string.
        /// </summary>
        [TestCase("CN=Иванов И. И., T=Главный инженер, O=Org", "Главный инженер")]
        [TestCase("CN=Petrov, OID.2.5.4.12=\"Engineer, chief\", O=Org", "Engineer, chief")]
        [TestCase("CN=Petrov, O=Org", "")]
        public void The_position_is_the_title_of_the_certificate_subject(string subject, string position)
        {
            Assert.That(XpsSignatureUtils.GetPositionFromCertificate(subject), Is.EqualTo(position));
        }

        [Test]
        public void A_digital_signature_survives_serialization()
        {
            // 300 bytes, so values wrap past 255 and the data is longer than one byte-sized
            // length.
            var data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            using (var stream = new DigitalSignature(data).Serialize())
                Assert.That(DigitalSignatureSerializer.Deserialize(stream).Data, Is.EqualTo(data));
        }
    }
}
