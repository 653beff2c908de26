/*
 * Data record describing one certificate found in a signed file, with its validity dates as text.
 */
namespace PdfStamper.Certificates
{
    class CertificateInfo
    {
        public string Id { get; set; }
        public string SignerRole { get; set; }
        public string Subject { get; set; }
        public string Thumbprint { get; set; }
        public string ValidTo { get; set; }
        public string ValidFrom { get; set; }
    }
}
