// Stand-in for the document server's data modifier (Welletec.Pilot.DataModifier): the backend that
// reads and changes objects on the server. The server host implements these interfaces.
using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public interface IModifierBackend
    {
        Guid GetDatabaseId();
        INPerson CurrentPerson();
        INPerson GetPerson(int id);
        INOrganisationUnit GetOrganisationUnit(int id);
        INPerson GetMainPersonOnPosition(int positionId);
        INObject GetObject(Guid id);
        INType GetType(int id);
        IFileStorageProvider FileStorage { get; }
        IModifier NewModifier();
    }

    public interface IModifier
    {
        IObjectChangeBuilder EditObject(Guid objectId);
        void Apply();
    }

    public class DChange
    {
        public INObject Old { get; set; }
        public INObject New { get; set; }
    }

    public interface IObjectChangeBuilder
    {
        DChange Change { get; }
        void DeleteFile(Guid fileId);
        INFile AddFile(IDocumentInfo document, IFileStorageProvider fileStorageProvider);
        /// <summary>
        /// Marks a signature request as signed.
        /// </summary>
        void SetSign(Guid signatureRequestId, string sign);
    }
}
