/*
 * Wraps a private MemoryStream and forwards every read, write, seek and length call to it. On top
 * of that it adds a one-way registered flag.
 */
using System.IO;

namespace Pilot.Xps.Domain
{
    /// <summary>
    /// An in-memory stream of a document context. Until Register is called its content is a draft
    /// that the context does not hand out.
    /// </summary>
    public class RegistrableMemoryStream : RegistrableStream
    {
        private readonly MemoryStream _stream = new MemoryStream();
        private bool _isRegistered;

        public override bool IsRegistered => _isRegistered;

        /// <summary>
        /// Calling it again changes nothing, and no member clears the flag.
        /// </summary>
        public override void Register()
        {
            _isRegistered = true;
        }

        public override bool CanRead => _stream.CanRead;
        public override bool CanSeek => _stream.CanSeek;
        public override bool CanWrite => _stream.CanWrite;
        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }

        public override void Flush() => _stream.Flush();
        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);
        public override void SetLength(long value) => _stream.SetLength(value);
        public override int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        /// <summary>
        /// The inner stream belongs to this wrapper alone. It is disposed only on an explicit
        /// Dispose, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
