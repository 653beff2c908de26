// The web server's part in this example: one document described by <folder>/document.json, its
// files kept as <folder>/files/<file id>, the common settings in <folder>/settings.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Pilot.WebServer.SDK;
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

    public class SignatureRequest : ISignatureRequest
    {
        public string Role { get; set; }
        public List<string> Signs { get; set; } = new();
        public CadesType LastSignCadesType { get; set; }
        IEnumerable<string> ISignatureRequest.Signs => Signs;
    }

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

    public class DocumentFolder : IFileLoader, ISettingsStore, IModifierProvider
    {
        private readonly string _folder;

        public DocumentFolder(string folder)
        {
            _folder = folder;
        }

        private string DocumentPath => Path.Combine(_folder, "document.json");

        public string FilePath(Guid fileId) => Path.Combine(_folder, "files", fileId.ToString());

        public Document Load()
        {
            var document = JsonConvert.DeserializeObject<Document>(File.ReadAllText(DocumentPath));
            foreach (var file in document.Files)
                file.Size = new FileInfo(FilePath(file.Id)).Length;
            return document;
        }

        public void Save(Document document)
        {
            File.WriteAllText(DocumentPath, JsonConvert.SerializeObject(document, Formatting.Indented));
        }

        public byte[] Download(Guid fileId, long size)
        {
            return File.ReadAllBytes(FilePath(fileId));
        }

        public IEnumerable<string> GetCommonSetting(string key)
        {
            var path = Path.Combine(_folder, "settings.json");
            return File.Exists(path) ? new[] { File.ReadAllText(path) } : Array.Empty<string>();
        }

        public IModifier NewModifier()
        {
            return new FolderModifier(this);
        }
    }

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
            if (Guid.Parse(_folder.Load().Id) != objectId)
                throw new InvalidOperationException($"Object {objectId} is not in this folder");
            return this;
        }

        public IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified, DateTime version, out Guid id)
        {
            id = Guid.NewGuid();
            return ReplaceFile(name, stream, id, created, accessed, modified, version);
        }

        public IObjectBuilder ReplaceFile(string name, Stream stream, Guid fileId, DateTime created, DateTime accessed, DateTime modified, DateTime version)
        {
            using var content = new MemoryStream();
            stream.CopyTo(content);
            _changes.Add((new DocumentFile { Id = fileId, Name = name, Created = created }, content.ToArray()));
            return this;
        }

        public void Apply()
        {
            var document = _folder.Load();
            foreach (var (file, content) in _changes)
            {
                document.Files.RemoveAll(x => x.Id == file.Id);
                document.Files.Add(file);
                File.WriteAllBytes(_folder.FilePath(file.Id), content);
            }
            _folder.Save(document);
            _changes.Clear();
        }
    }
}
