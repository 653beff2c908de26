/*
 * Store location to search, plus the email alias table applied before certificate lookup.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Pilot.Xps.Domain.CertificateStorage
{
    public interface ICertificateStorageSettings
    {
        StoreLocation StoreLocation { get; set; }
        IDictionary<string, string> CertificatesMap { get; set; }
    }
}
