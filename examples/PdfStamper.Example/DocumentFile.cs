/*
 * A file entry of document.json that is also the SDK file; Size is kept out of the JSON, and
 * DocumentFolder.Load fills it from the stored file's length.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper.Example
{
    public class DocumentFile : IFile
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        [JsonIgnore] public long Size { get; set; }
        public DateTime Created { get; set; }
        public List<SignatureRequest> SignatureRequests { get; set; } = new();
        IEnumerable<ISignatureRequest> IFile.SignatureRequests => SignatureRequests;
    }
}
