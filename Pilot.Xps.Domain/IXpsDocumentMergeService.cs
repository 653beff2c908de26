/*
 * Produces merged document bytes for a document object and its type.
 */
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain
{
    public interface IXpsDocumentMergeService
    {
        byte[] MergeDocument(INObject document, INType type);
    }
}
