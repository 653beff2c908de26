// The web server's part in this example: one document described by <folder>/document.json, its
// files kept as <folder>/files/<file id>, the common settings in <folder>/settings.json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Pilot.WebServer.SDK;

namespace PdfStamper.Example
{
    /// <summary>
    /// One instance serves the file, settings and modifier services, so Program exports the same
    /// folder for all three.
    /// </summary>
    public class DocumentFolder : IFileLoader, ISettingsStore, IModifierProvider
    {
        private readonly string _folder;

        public DocumentFolder(string folder)
        {
            _folder = folder;
        }

        private string DocumentPath => Path.Combine(_folder, "document.json");

        /// <summary>
        /// Stored files sit under files/ and are named by the Guid's default hyphenated string
        /// form.
        /// </summary>
        public string FilePath(Guid fileId) => Path.Combine(_folder, "files", fileId.ToString());

        public Document Load()
        {
            var document = JsonConvert.DeserializeObject<Document>(File.ReadAllText(DocumentPath));
            // Size is not in the JSON, so it is read from each stored copy; a listed file that is
            // absent from files/ makes FileInfo.Length throw FileNotFoundException.
            foreach (var file in document.Files)
                file.Size = new FileInfo(FilePath(file.Id)).Length;
            return document;
        }

        public void Save(Document document)
        {
            // Rewrites document.json whole; Size is left out because of its JsonIgnore.
            File.WriteAllText(DocumentPath, JsonConvert.SerializeObject(document, Formatting.Indented));
        }

        public byte[] Download(Guid fileId, long size)
        {
            return File.ReadAllBytes(FilePath(fileId));
        }

        public IEnumerable<string> GetCommonSetting(string key)
        {
            var path = Path.Combine(_folder, "settings.json");
            // Whatever the key, the whole text of settings.json is the single value, and with no
            // settings file the sequence is empty.
            return File.Exists(path) ? new[] { File.ReadAllText(path) } : Array.Empty<string>();
        }

        public IModifier NewModifier()
        {
            // Each call gives a new modifier with its own empty queue of changes.
            return new FolderModifier(this);
        }
    }
}
