/*
 * Plain transfer object filled from the signature builder's results. The certificate travels as
 * raw bytes, or null when there is none.
 */
using System;

namespace Pilot.Xps.Entities
{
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
        /// <summary>
        /// The date is text, passed on as the builder gives it.
        /// </summary>
        public string SignDate { get; set; }
        public byte[] Certificate { get; set; }
        public bool IsSigned { get; set; }
        public bool IsValid { get; set; }
        public bool IsCertificateValid { get; set; }
        public bool IsAdditional { get; set; }
    }
}
