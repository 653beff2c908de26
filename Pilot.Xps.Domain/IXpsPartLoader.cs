/*
 * Retrieves the parts of an XPS document: body bytes, digital signatures with their definitions,
 * definitions alone, and further signature records from the data model.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Pilot.Xps.Domain.Signatures;

namespace Pilot.Xps.Domain
{
    public interface IXpsPartLoader
    {
        byte[] DownloadXpsBody();
        IList<DigitalSignature> DownloadSignatures(out IList<System.Windows.Xps.Packaging.XpsSignatureDefinition> signatureDefinitions);
        IList<System.Windows.Xps.Packaging.XpsSignatureDefinition> DownloadSignatureDefinitions();

        IList<INSignature> GetAdditionalDefinitions();
    }
}
