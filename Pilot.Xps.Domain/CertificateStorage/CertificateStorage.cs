/*
 * Resolves a person to a signing certificate from the configured certificate store. The
 * constructor reads the personal store once and keeps certificates that are currently valid, allow
 * digital signatures and hold a private key. It indexes them by subject email. GetCertificate2
 * passes the person's email through the alias table and looks the result up in that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.CertificateStorage
{
    public class CertificateStorage : ICertificateStorage
    {
        /// <summary>
        /// Keyed by the subject's email name. It is built once, so certificates added to the store
        /// later are never seen, and ones that expire later are still returned.
        /// </summary>
        private readonly IDictionary<string, X509Certificate2> _certificateCollection;
        /// <summary>
        /// Email-to-key aliases: a mapped value replaces the person's email before the lookup.
        /// </summary>
        private readonly IDictionary<string, string> _certificatesMap;

        public CertificateStorage(ICertificateStorageSettings settings)
        {
            _certificatesMap = settings.CertificatesMap;
            _certificateCollection = GetCertificatesCollection(settings.StoreLocation);
        }
        public X509Certificate2 GetCertificate2(INPerson person)
        {
            // An empty index means nothing passed the filters at construction, and this is
            // reported apart from a miss for one person.
            if (_certificateCollection.Count == 0)
                throw new Exception("Certificates for signing are not found or do not meet signing criteria.");

            var key = person.Email;
            // Example: if the map holds a@x -> b@x, a person with email a@x gets the certificate
            // whose subject email is b@x. This is one level only, and the mapped value is not
            // mapped again.
            if (_certificatesMap.ContainsKey(key))
            {
                key = _certificatesMap[key];
            }

            var certificate = _certificateCollection.TryGetValue(key, out X509Certificate2 cert)
                ? cert
                : null;

            if (certificate == null)
                throw new Exception("Certificate not found. Check user email.");
            return certificate;
        }

        private static IDictionary<string, X509Certificate2> GetCertificatesCollection(StoreLocation storeLocation)
        {
            var certificates = GetCertificates(StoreName.My, storeLocation);
            // validOnly true also drops certificates whose chain does not validate, besides those
            // outside their validity period right now.
            certificates = certificates.Find(X509FindType.FindByTimeValid, DateTime.Now, true);
            certificates = certificates.Find(X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, false);

            var dictionary = new Dictionary<string, X509Certificate2>();
            // A later certificate with the same subject email overwrites an earlier one, so one
            // per email is kept. The default comparer makes the email key case-sensitive.
            foreach (var item in certificates.Cast<X509Certificate2>().Where(cer => cer.HasPrivateKey))
            {
                string subjectEmail = item.GetNameInfo(X509NameType.EmailName, false);
                if (string.IsNullOrEmpty(subjectEmail))
                    continue;
                dictionary[subjectEmail] = item;
            }

            return dictionary;
        }

        private static X509Certificate2Collection GetCertificates(StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            // OpenExistingOnly makes Open throw if the store does not exist instead of creating
            // it.
            store.Open(OpenFlags.OpenExistingOnly);
            var certificates = store.Certificates;
            store.Close();
            return certificates;
        }
    }
}
