// Plays the web server's part: composes PdfStamper through MEF and calls it on one document folder.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Pilot.WebServer.SDK;

namespace PdfStamper.Example
{
    public static class Program
    {
        /// <summary>
        /// MEF builds the stamper from its assembly once the folder is exported as all three
        /// services its imports need. GetExportedValue throws if the catalog does not give exactly
        /// one IPdfStamper export.
        /// </summary>
        public static IPdfStamper Compose(DocumentFolder folder)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(global::PdfStamper.PdfStamper).Assembly));
            container.ComposeExportedValue<IFileLoader>(folder);
            container.ComposeExportedValue<ISettingsStore>(folder);
            container.ComposeExportedValue<IModifierProvider>(folder);
            return container.GetExportedValue<IPdfStamper>();
        }

        public static int Main(string[] args)
        {
            // Only the folder and the command are checked here. stamp reads args[2] and args[3],
            // and move reads args[2] to args[4], so a shorter command line throws
            // IndexOutOfRangeException.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PdfStamper.Example <folder> can | stamp <Metadata|Content> <out.pdf> | move <stampId> <x> <y>");
                return 1;
            }
            var folder = new DocumentFolder(args[0]);
            var stamper = Compose(folder);
            var document = folder.Load();
            // The context's Version is the document's own Version from document.json.
            var context = new PdfDocumentContext { Document = document, Version = document.Version };
            switch (args[1])
            {
                case "can":
                    Console.WriteLine(stamper.CanAddStamps(context));
                    return 0;
                case "stamp":
                    // The first file whose name ends in .pdf, in any case, is stamped; First
                    // throws InvalidOperationException when there is none.
                    var pdf = document.Files.First(x => Path.GetExtension(x.Name).Equals(".pdf", StringComparison.OrdinalIgnoreCase));
                    using (var stream = new MemoryStream())
                    {
                        stream.Write(File.ReadAllBytes(folder.FilePath(pdf.Id)));
                        // The stamper works on a writable in-memory copy rewound to its start, so
                        // the stored PDF is left as it was and the output is what the stream holds
                        // afterwards.
                        stream.Position = 0;
                        // Enum.Parse here is case-sensitive, so the mode must be written Metadata
                        // or Content; other text throws ArgumentException.
                        stamper.AddStamps(stream, Enum.Parse<PdfStamperMode>(args[2]), context);
                        File.WriteAllBytes(args[3], stream.ToArray());
                    }
                    Console.WriteLine($"Written {args[3]}");
                    return 0;
                case "move":
                    stamper.OnStampPositionChanged(new StampPositionArgs
                    {
                        Context = context, StampId = args[2], X = double.Parse(args[3]), Y = double.Parse(args[4])
                    });
                    Console.WriteLine($"Saved position of stamp {args[2]}");
                    return 0;
                default:
                    Console.WriteLine($"Unknown command {args[1]}");
                    return 1;
            }
        }
    }
}
