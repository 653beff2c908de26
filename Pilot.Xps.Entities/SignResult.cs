/*
 * Outcome of merging exported signatures back into a package and verifying them.
 */
namespace Pilot.Xps.Entities
{
    public enum SignResult
    {
        SignedSuccessfully,
        ObjectHasNoSignatures,
        InvalidSignature,
        SignatureNotMerged
    }
}
