/*
 * Signs a document's signature positions with a given certificate and lists its XPS signatures,
 * either current or as of a snapshot time.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Signatures
{
    public interface IXpsDocumentSigner
    {
        void SignDocumentWithCertificate(INObject document, IEnumerable<int> positionIds, X509Certificate2 certificate);
        IList<XpsDigitalSignature> GetSignatures(INObject document);
        IList<XpsDigitalSignature> GetSignatures(INObject document, DateTime snapshotDateTime);
    }
}
