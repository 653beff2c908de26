/*
 * Implements the SDK's modifier and object builder over a DocumentFolder. Edit checks the id
 * against document.json and returns this same builder. AddFile and ReplaceFile copy each stream
 * into memory and queue it. Apply reloads the document, replaces or adds each queued entry, writes
 * its content under files/ and saves. Nothing in the folder changes before Apply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pilot.WebServer.SDK;

namespace PdfStamper.Example
{
    /// <summary>
    /// Queues the file changes of the document and writes them to the folder on Apply.
    /// </summary>
    public class FolderModifier : IModifier, IObjectBuilder
    {
        private readonly DocumentFolder _folder;
        private readonly List<(DocumentFile File, byte[] Content)> _changes = new();

        public FolderModifier(DocumentFolder folder)
        {
            _folder = folder;
        }

        public IObjectBuilder Edit(Guid objectId)
        {
            // document.json is reloaded on every Edit; Guid.Parse throws FormatException when the
            // stored Id is not a Guid.
            if (Guid.Parse(_folder.Load().Id) != objectId)
                throw new InvalidOperationException($"Object {objectId} is not in this folder");
            return this;
        }

        public IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified, DateTime version, out Guid id)
        {
            // The new id goes out to the caller at once, before Apply has written anything.
            id = Guid.NewGuid();
            return ReplaceFile(name, stream, id, created, accessed, modified, version);
        }

        public IObjectBuilder ReplaceFile(string name, Stream stream, Guid fileId, DateTime created, DateTime accessed, DateTime modified, DateTime version)
        {
            using var content = new MemoryStream();
            // The stream is copied from its current position to its end, so the caller may dispose
            // it once this returns.
            stream.CopyTo(content);
            _changes.Add((new DocumentFile { Id = fileId, Name = name, Created = created }, content.ToArray()));
            return this;
        }

        public void Apply()
        {
            var document = _folder.Load();
            foreach (var (file, content) in _changes)
            {
                // Removing any entry with the same id first lets ReplaceFile overwrite. When the
                // queue holds two changes for one id, the later one wins. The replaced entry moves
                // to the end of the list.
                document.Files.RemoveAll(x => x.Id == file.Id);
                document.Files.Add(file);
                File.WriteAllBytes(_folder.FilePath(file.Id), content);
            }
            _folder.Save(document);
            // The queue is cleared only after Save, so an exception leaves every queued change in
            // place for another Apply.
            _changes.Clear();
        }
    }
}
