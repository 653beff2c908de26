/*
 * Gives each reader or writer its own position over a stream that several wrappers share. Every
 * read, write and seek locks the inner stream, moves it to this wrapper's Position, runs the call,
 * then stores the inner position back. Flush, SetLength, Length and the Can members only lock and
 * forward, and registration is passed to an inner RegistrableStream.
 */
using System.IO;

namespace Pilot.Xps.Domain
{
    public class PositionKeeperStream : RegistrableStream
    {
        private readonly Stream _stream;

        /// <summary>
        /// The wrapper does not own the inner stream: Dispose is not overridden, so disposing the
        /// wrapper leaves the inner stream open.
        /// </summary>
        public PositionKeeperStream(Stream stream)
        {
            _stream = stream;
        }

        public override void Flush()
        {
            lock (_stream)
            {
                _stream.Flush();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            lock (_stream)
            {
                // Seeking from Current is relative to this wrapper: at Position 10, Seek(5,
                // SeekOrigin.Current) gives 15, whatever another wrapper did.
                _stream.Position = Position;
                var pos = _stream.Seek(offset, origin);
                Position = _stream.Position;
                return pos;
            }
        }

        public override void SetLength(long value)
        {
            lock (_stream)
            {
                _stream.SetLength(value);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                _stream.Position = Position;
                var read = _stream.Read(buffer, offset, count);
                Position = _stream.Position;
                return read;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_stream)
            {
                _stream.Position = Position;
                _stream.Write(buffer, offset, count);
                Position = _stream.Position;
            }
        }

        public override bool CanRead
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanRead;
                }
            }
        }

        public override bool CanSeek
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanSeek;
                }
            }
        }

        public override bool CanWrite
        {
            get
            {
                lock (_stream)
                {
                    return _stream.CanWrite;
                }
            }
        }

        public override long Length
        {
            get
            {
                lock (_stream)
                {
                    return _stream.Length;
                }
            }
        }

        /// <summary>
        /// Position starts at 0 whatever the inner stream's position, and setting it only takes
        /// effect at the next read, write or seek.
        /// </summary>
        public override long Position { get; set; }

        /// <summary>
        /// An inner stream that is not a RegistrableStream counts as unregistered, and Register on
        /// it throws NotSupportedException.
        /// </summary>
        public override bool IsRegistered => (_stream as RegistrableStream)?.IsRegistered ?? false;
        public override void Register()
        {
            if (_stream is RegistrableStream registrable)
                registrable.Register();
            else
                throw new System.NotSupportedException();
        }
    }
}
