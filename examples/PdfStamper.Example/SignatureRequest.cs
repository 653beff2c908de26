/*
 * A signature request as stored in document.json; its Signs list also serves as the SDK's
 * read-only sequence.
 */
using System.Collections.Generic;
using Pilot.WebServer.SDK.Data;

namespace PdfStamper.Example
{
    public class SignatureRequest : ISignatureRequest
    {
        public string Role { get; set; }
        public List<string> Signs { get; set; } = new();
        public CadesType LastSignCadesType { get; set; }
        IEnumerable<string> ISignatureRequest.Signs => Signs;
    }
}
