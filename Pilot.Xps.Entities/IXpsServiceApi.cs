using System;

namespace Pilot.Xps.Entities
{
    /// <summary>
    /// The document server's XPS service, called by the client through a server command proxy.
    /// </summary>
    public interface IXpsServiceApi
    {
        byte[] MergeXpsDocument(Guid documentId);
        void SignDocument(Guid documentId, int signerId);
    }
}
