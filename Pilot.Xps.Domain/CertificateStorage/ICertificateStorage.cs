/*
 * Gives the certificate to sign with for a given person.
 */
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.CertificateStorage
{
    public interface ICertificateStorage
    {
        X509Certificate2 GetCertificate2(INPerson person);
    }
}
