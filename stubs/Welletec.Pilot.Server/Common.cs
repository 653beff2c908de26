// Stand-in for the document server's common library (Welletec.Pilot.Common, .Utils, .Transport):
// only the helpers that the XPS domain calls.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// An error raised inside a named server process.
    /// </summary>
    [Serializable]
    public class ContextException : Exception
    {
        public ContextException(string message, string processName) : base(message)
        {
            ProcessName = processName;
        }

        protected ContextException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ProcessName = info.GetString(nameof(ProcessName));
        }

        public string ProcessName { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ProcessName), ProcessName);
        }
    }

    public static class SpecialDirectoryProvider
    {
        public static string GetTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "Pilot");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// Tells the kinds of a document's files by their names.
    /// </summary>
    public static class FileExtensionHelper
    {
        public const string DigitalSignaturePrefix = "PilotDigitalSignature_";
        public const string AnnotationPrefix = "PilotAnnotation_";
        public const string AnnotationMessagePrefix = "PilotAnnotationMessage_";

        public static bool IsXpsAlike(this string fileName)
        {
            var extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();
            return extension == ".xps" || extension == ".oxps";
        }

        public static bool IsSupportedDocument(this string fileName)
        {
            return fileName.IsXpsAlike() || Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant() == ".pdf";
        }

        public static bool IsDigitalSignatureFile(this string fileName)
        {
            return fileName != null && fileName.StartsWith(DigitalSignaturePrefix, StringComparison.Ordinal);
        }

        public static bool IsAnnotationFile(this string fileName)
        {
            return fileName != null && fileName.StartsWith(AnnotationPrefix, StringComparison.Ordinal);
        }

        public static bool IsAnnotationMessageFile(this string fileName)
        {
            return fileName != null && fileName.StartsWith(AnnotationMessagePrefix, StringComparison.Ordinal);
        }
    }
}

namespace Welletec.Pilot.Common.Utils
{
    public static class CultureInvariantDoublesParseHelper
    {
        /// <summary>
        /// Parses a number written with either a dot or a comma as the decimal separator.
        /// </summary>
        public static bool TryParseDouble(string value, out double result)
        {
            return double.TryParse((value ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}

namespace Welletec.Pilot.Transport
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the stream from its current position to the end.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// The server's file archive; the server host implements it.
    /// </summary>
    public interface IFileArchiveApi
    {
        long GetFilePosition(Guid fileId);
        byte[] GetFileChunk(Guid fileId, long position, int count);
    }
}
