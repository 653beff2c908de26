// Stand-in for the web server's plug-in SDK (Pilot.WebServer.SDK): the PDF stamper contract.
using System;
using System.IO;
using Pilot.WebServer.SDK.Data;

namespace Pilot.WebServer.SDK
{
    public enum PdfStamperMode
    {
        /// <summary>Stamps are movable annotations.</summary>
        Metadata,
        /// <summary>Stamps are painted into the page content.</summary>
        Content
    }

    public interface IPdfStamper
    {
        void AddStamps(Stream stream, PdfStamperMode mode, PdfDocumentContext context);
        bool CanAddStamps(PdfDocumentContext context);
        void OnStampPositionChanged(StampPositionArgs args);
    }

    public class PdfDocumentContext
    {
        public IObject Document { get; set; }
        public DateTime Version { get; set; }
    }

    public class StampPositionArgs
    {
        public PdfDocumentContext Context { get; set; }
        public string StampId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
