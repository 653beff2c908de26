/*
 * Mutable display state of one signature spot: status flags, signer, spot id, certificate and
 * date, plus derived captions. Equality and hashing use only certificate, sign date, spot id and
 * signer name, so sets and Union treat entries matching on these as one. Assign copies another
 * entry's data and always clears the checked flag.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Pilot.Xps.Domain.Signatures
{
    public class SignatureDisplayParams
    {
        private string _signerName;
        public bool IsSigned { get; set; }
        public bool IsValid { get; set; }
        public bool IsChecking { get; set; }
        public bool IsCertificateValid { get; set; }
        public bool CanUserSign { get; set; }

        /// <summary>
        /// The setter also overwrites RequestedSigner, and the getter returns "Unknown position"
        /// for null or empty names, so it never yields null or empty.
        /// </summary>
        public string SignerName
        {
            get => string.IsNullOrEmpty(_signerName) ? "Unknown position" : _signerName;
            set
            {
                _signerName = value;
                RequestedSigner = _signerName;
            }
        }
        public Guid? SignerId { get; set; }
        public string RequestedSigner { get; set; }
        public Guid? SignId { get; set; }
        public X509Certificate Certificate { get; set; }
        public bool IsChecked { get; set; }
        public string SignDate { get; set; }

        public string Role { get; set; }

        /// <summary>
        /// Example: empty Role and unsigned gives No signature; Role Approver gives No signature
        /// "Approver"; empty Role but signed gives No signature "".
        /// </summary>
        public string NoSignText
        {
            get
            {
                string result = "No signature";
                if (string.IsNullOrEmpty(Role) && !IsSigned)
                {
                    return result;
                }
                return result + " \"" + Role + "\"";
            }
        }

        /// <summary>
        /// Yields "Signed" only for a signed entry with an empty Role; every other case gives an
        /// empty string.
        /// </summary>
        public string SignedText
        {
            get
            {
                string result = "Signed";
                if (!string.IsNullOrEmpty(Role) || !IsSigned)
                {
                    return String.Empty;
                }
                return result;
            }
        }

        public bool IsAdditional { get; set; }

        /// <summary>
        /// Flags such as IsSigned, IsValid and Role are ignored; two entries are equal when the
        /// four identity fields match or are both absent.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as SignatureDisplayParams;
            if (that == null)
                return false;

            var certificate = (Certificate != null && that.Certificate != null && Certificate.Equals(that.Certificate))
                            || (Certificate == null && that.Certificate == null);
            var signDate = (SignDate != null && that.SignDate != null && SignDate.Equals(that.SignDate))
                            || (SignDate == null && that.SignDate == null);
            var id = SignId.HasValue && SignId.Equals(that.SignId)
                     || !SignId.HasValue && !that.SignId.HasValue;
            var signerName = (SignerName != null && that.SignerName != null && SignerName.Equals(that.SignerName))
                             || (SignerName == null && that.SignerName == null);

            return certificate && signDate && id && signerName;
        }

        /// <summary>
        /// Hashes the same four fields Equals compares, so equal entries get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var certificate = Certificate != null ? Certificate.GetHashCode() : 0;  
            var signDate = SignDate != null ? SignDate.GetHashCode() : 0;
            var id = SignId.HasValue ? SignId.GetHashCode() : 0;
            var signerName = SignerName != null ? SignerName.GetHashCode() : 0;
            return certificate ^ id ^ signDate ^ signerName;
        }

        /// <summary>
        /// SignerName is set before RequestedSigner because its setter overwrites RequestedSigner;
        /// IsChecking, IsCertificateValid and Role are not copied.
        /// </summary>
        public void Assign(SignatureDisplayParams displayParams)
        {
            IsSigned = displayParams.IsSigned;
            IsValid = displayParams.IsValid;
            CanUserSign = displayParams.CanUserSign;
            SignerName = displayParams.SignerName;
            RequestedSigner = displayParams.RequestedSigner;
            SignerId = displayParams.SignerId;
            SignId = displayParams.SignId;
            Certificate = displayParams.Certificate;
            SignDate = displayParams.SignDate;
            IsChecked = false;
            IsAdditional = displayParams.IsAdditional;
        }
    }
}
