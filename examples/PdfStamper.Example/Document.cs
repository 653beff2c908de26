/*
 * A document read from and written to document.json that acts as the SDK object, its type and its
 * one file snapshot: the type's name is TypeName, the snapshot's time is Version, and the previous
 * snapshots are always empty.
 */
using System;
using System.Collections.Generic;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper.Example
{
    public class Document : IObject, IType, IFilesSnapshot
    {
        public string Id { get; set; }
        public string TypeName { get; set; }
        public DateTime Version { get; set; }
        public List<DocumentFile> Files { get; set; } = new();

        IType IObject.Type => this;
        string IType.Name => TypeName;
        IFilesSnapshot IObject.ActualFileSnapshot => this;
        IEnumerable<IFilesSnapshot> IObject.PreviousFileSnapshots => Array.Empty<IFilesSnapshot>();
        DateTime IFilesSnapshot.Created => Version;
        IEnumerable<IFile> IFilesSnapshot.Files => Files;
    }
}
