/*
 * Reads timestamp data out of CMS signatures with BouncyCastle. GetTimestampToken takes the
 * signature timestamp token from a signer's unsigned attributes. GetTimeStampCertificate takes a
 * certificate from the token's own certificate-values attribute. Both return null as soon as an
 * expected attribute or value is absent, instead of throwing.
 */
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace PdfStamper.Certificates
{
    internal class Asn1Helper
    {
        public static TimeStampToken? GetTimestampToken(SignerInformation signerInfo)
        {
            if (signerInfo.UnsignedAttributes == null)
            {
                return null;
            }

            var attribute = signerInfo
                .UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken];

            if (attribute == null)
            {
                return null;
            }

            var attr = attribute.AttrValues.FirstOrDefault();

            if (attr == null)
            {
                return null;
            }
            // The attribute value is itself a CMS SignedData structure, so only the first value is
            // re-encoded to bytes and parsed as one before it is wrapped as a token.
            return new TimeStampToken(new CmsSignedData(attr.ToAsn1Object().GetEncoded()));
        }
    
        public static X509Certificate? GetTimeStampCertificate(TimeStampToken token)
        {
            var certAttribute = token.UnsignedAttributes?.GetAll(PkcsObjectIdentifiers.IdAAEtsCertValues);

            if (certAttribute == null)
            {
                return null;
            }
            if (certAttribute.FirstOrDefault() is not Org.BouncyCastle.Asn1.Cms.Attribute attr)
                return null;
            if (attr.AttrValues.FirstOrDefault() is not Asn1Sequence sequence)
                return null;

            // Only the first entry of the certificate-values sequence is turned into a
            // certificate, and any further entries are ignored.
            var asn1Encodable = sequence[0];
            if (asn1Encodable == null)
            {
                return null;
            }

            return new X509Certificate(asn1Encodable.GetEncoded());
        }
    }
}
