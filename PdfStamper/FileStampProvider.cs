/*
 * Keeps each stamp's position as a small indented JSON file attached to the document version,
 * named after the stamp id plus the stamp-position suffix. GetStampPosition finds that file in the
 * snapshot that matches the context version, downloads it and parses X and Y. UpdateStampPosition
 * serializes new coordinates and either replaces the existing file or adds a new one through a
 * modifier, then applies the change. When no snapshot matches the version, lookups return null and
 * updates do nothing.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;
using PdfStamper.Settings;

namespace PdfStamper
{
    class FileStampProvider
    {
        private readonly IFileLoader _fileLoader;
        private readonly IModifierProvider _modifierProvider;

        public FileStampProvider(IFileLoader fileLoader, IModifierProvider modifierProvider)
        {
            _fileLoader = fileLoader;
            _modifierProvider = modifierProvider;
        }

        public StampPosition? GetStampPosition(PdfDocumentContext context, string stampId)
        {
            var filesSnapshot = Utils.GetFilesSnapshot(context);
            if (filesSnapshot == null)
                return null;
            // The name must match exactly and case-sensitively: stamp id "abc" looks for "abc"
            // followed by the suffix.
            var stampFile = filesSnapshot.Files.FirstOrDefault(n=> n.Name.Equals(stampId + Constants.SIGNATURE_STAMP_EXT));
            if (stampFile == null)
                return null;
            var content = _fileLoader.Download(stampFile.Id, stampFile.Size);
            return DeserializeStampPosition(content);
        }

        public void UpdateStampPosition(StampPositionArgs args)
        {
            var filesSnapshot = Utils.GetFilesSnapshot(args.Context);
            if (filesSnapshot == null)
                return;
            var stampsFilename = args.StampId + Constants.SIGNATURE_STAMP_EXT;
            var stampFile = filesSnapshot.Files.FirstOrDefault(n => n.Name.Equals(stampsFilename));
            var modifier = _modifierProvider.NewModifier();
            // The document id is held as a string and must parse as a Guid, otherwise Guid.Parse
            // throws before any file is changed.
            var fileBuilder = modifier.Edit(Guid.Parse(args.Context.Document.Id));
            var stampStream = GetStreamFromStampData(new StampPosition{X = args.X, Y = args.Y});
            // An existing position file is replaced and reuses its id. Otherwise a new file is
            // added to the version given in the context.
            if (stampFile != null)
            {
                fileBuilder.ReplaceFile(stampFile.Name, stampStream, stampFile.Id, stampFile.Created, DateTime.Now, DateTime.Now, filesSnapshot.Created);
            }
            else
            {
                fileBuilder.AddFile(stampsFilename, stampStream, DateTime.Now, DateTime.Now, DateTime.Now, args.Context.Version, out _);
            }
            // Apply is called once, after either branch has queued its file change.
            modifier.Apply();
        }
        private string SerializeStampPosition(StampPosition position)
        {
            return JsonConvert.SerializeObject(position, new JsonSerializerSettings { Formatting = Formatting.Indented });
        }

        private StampPosition? DeserializeStampPosition(byte[] jsonBytes)
        {
            var jsonString = System.Text.Encoding.UTF8.GetString(jsonBytes);
            if (jsonString == null)
                return null;
            return JsonConvert.DeserializeObject<StampPosition>(jsonString);
        }
        
        /// <summary>
        /// The stream is rewound to position 0, so a reader starts at the first byte of the JSON
        /// rather than at its end.
        /// </summary>
        private Stream GetStreamFromStampData(StampPosition stampPosition)
        {
            var jsonString = SerializeStampPosition(stampPosition);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
            MemoryStream ms = new MemoryStream();
            ms.Write(bytes, 0, bytes.Length);
            ms.Position = 0;

            return ms;
        }
    }
}
