/*
 * Maps a signature entry from the data classes to an XPS signature definition.
 */
using System.Windows.Xps.Packaging;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.Signatures
{
    internal static class SignatureExtensions
    {
        public static XpsSignatureDefinition ToXpsSignatureDefinition(this INSignature signature)
        {
            // The signature's Id becomes the definition's SpotId and its Role becomes Intent;
            // readers later pair package signatures with spots by that SpotId.
            return new XpsSignatureDefinition
            {
                RequestedSigner = signature.RequestedSigner,
                SpotId = signature.Id,
                Intent = signature.Role,
            };
        }
    }
}
