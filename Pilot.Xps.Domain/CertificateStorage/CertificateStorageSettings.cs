using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Pilot.Xps.Domain.CertificateStorage
{
    /// <summary>
    /// Signing certificates come from the server account's personal store; the map sends a
    /// person's e-mail to the e-mail of the certificate to use instead.
    /// </summary>
    public class CertificateStorageSettings : ICertificateStorageSettings
    {
        public StoreLocation StoreLocation { get; set; } = StoreLocation.CurrentUser;

        public IDictionary<string, string> CertificatesMap { get; set; } = new Dictionary<string, string>();
    }
}
