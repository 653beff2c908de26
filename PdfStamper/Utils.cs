/*
 * Finds the file snapshot whose creation time equals the context version to the tick, checking the
 * current snapshot before earlier ones. Returns null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using Pilot.WebServer.SDK;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper
{
    internal class Utils
    {
        public static IFilesSnapshot? GetFilesSnapshot(PdfDocumentContext context)
        {
            var filesSnapshots = new List<IFilesSnapshot> {context.Document.ActualFileSnapshot};
            
            filesSnapshots.AddRange(context.Document.PreviousFileSnapshots);
            
            return filesSnapshots.FirstOrDefault(snapshot => snapshot.Created.Ticks.Equals(context.Version.Ticks));
        }
    }
}
