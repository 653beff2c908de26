/*
 * Serves merge and sign requests by loading the object from the backend and handing it to a merge
 * service or signer built per call. The file loader over the archive is created once and shared by
 * all calls.
 */
using System;
using System.ComponentModel.Composition;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using Pilot.Xps.Domain.CertificateStorage;
using Pilot.Xps.Domain.Context;
using Pilot.Xps.Domain.Signatures;
using Pilot.Xps.Entities;

namespace Pilot.Xps.Domain.Service
{
    /// <summary>
    /// The server side of the XPS service: the server host creates it with its backend and file
    /// archive, and runs the commands that clients send to XpsServerConstants.XpsServiceName.
    /// </summary>
    [Export(XpsServerConstants.XpsServiceName, typeof(IXpsServiceApi))]
    public class XpsService : IXpsServiceApi
    {
        private readonly IModifierBackend _backend;
        private readonly IFileLoader _fileLoader;
        private readonly Lazy<ICertificateStorage> _certificateStorage;

        /// <summary>
        /// MEF supplies the backend and the file archive when it creates the exported service.
        /// </summary>
        [ImportingConstructor]
        public XpsService(IModifierBackend backend, IFileArchiveApi fileArchiveApi)
        {
            _backend = backend;
            _fileLoader = new FileLoader(fileArchiveApi);
            // The certificate storage is built on the first signing and reused by later calls;
            // merging never creates it.
            _certificateStorage = new Lazy<ICertificateStorage>(() =>
                new CertificateStorage.CertificateStorage(new CertificateStorageSettings()));
        }

        public byte[] MergeXpsDocument(Guid documentId)
        {
            var document = _backend.GetObject(documentId);
            return new XpsDocumentMergeService(_fileLoader).MergeDocument(document, _backend.GetType(document.TypeId));
        }

        public void SignDocument(Guid documentId, int signerId)
        {
            var signer = _backend.GetPerson(signerId);
            var certificate = _certificateStorage.Value.GetCertificate2(signer);
            // The positions signed for are the signer's own positions.
            new XpsDocumentSigner(_backend, _fileLoader)
                .SignDocumentWithCertificate(_backend.GetObject(documentId), signer.Positions, certificate);
        }
    }
}
