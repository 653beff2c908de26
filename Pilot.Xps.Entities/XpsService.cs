using System;

namespace Pilot.Xps.Entities
{
    public static class XpsServerConstants
    {
        /// <summary>
        /// The name under which the server exports the XPS service and the client asks for it.
        /// </summary>
        public const string XpsServiceName = "XpsService";
    }

    /// <summary>
    /// The document server's XPS service, called by the client through a server command proxy.
    /// </summary>
    public interface IXpsServiceApi
    {
        byte[] MergeXpsDocument(Guid documentId);
        void SignDocument(Guid documentId, int signerId);
    }

    public enum SignResult
    {
        SignedSuccessfully,
        ObjectHasNoSignatures,
        InvalidSignature,
        SignatureNotMerged
    }

    /// <summary>
    /// One signature of a document, as the signer reports it.
    /// </summary>
    public class XpsDigitalSignature
    {
        public Guid? Id { get; set; }
        public Guid? SignerId { get; set; }
        public string SignerName { get; set; }
        public string RequestedSigner { get; set; }
        public string Role { get; set; }
        public string SignDate { get; set; }
        public byte[] Certificate { get; set; }
        public bool IsSigned { get; set; }
        public bool IsValid { get; set; }
        public bool IsCertificateValid { get; set; }
        public bool IsAdditional { get; set; }
    }
}
