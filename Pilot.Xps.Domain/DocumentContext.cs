/*
 * Holds one stream per DocumentUsageArea in a concurrent dictionary, starting with the original
 * document stream, and disposes all of them when disposed. Callers get PositionKeeperStream
 * wrappers, so each keeps its own position over a shared stream. CreateStream adds a memory stream
 * that GetStream hides until it is registered; ModifyStream swaps an area's stream for a copy and
 * parks the old one until Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Pilot.Xps.Domain
{
    public class DocumentContext : IDisposable
    {
        private readonly ConcurrentDictionary<DocumentUsageArea, Stream> _streams =
            new ConcurrentDictionary<DocumentUsageArea, Stream>();

        /// <summary>
        /// Streams replaced by ModifyStream; wrappers handed out earlier still point at them, so
        /// they are disposed only in Dispose.
        /// </summary>
        internal readonly ConcurrentBag<Stream> _abandonedStreams = new ConcurrentBag<Stream>();

        public DocumentContext(Stream originalStream)
        {
            _streams.TryAdd(DocumentUsageArea.Original, originalStream);
        }

        public RegistrableStream CreateStream(DocumentUsageArea area)
        {
            var stream = new RegistrableMemoryStream();
            // Each area holds one stream, so creating an area twice, Original included, throws.
            if (!_streams.TryAdd(area, stream))
                throw new InvalidOperationException("Stream with the same name has already been added.");
            return new PositionKeeperStream(stream);
        }

        public Stream GetStream(DocumentUsageArea usageArea)
        {
            if (_streams.TryGetValue(usageArea, out var stream))
            {
                // A RegistrableMemoryStream reads as absent until its IsRegistered is true; a
                // stream of any other type is returned wrapped.
                if (stream is RegistrableMemoryStream registrable && !registrable.IsRegistered)
                    return null;

                return new PositionKeeperStream(stream);
            }

            return null;
        }

        public Stream CloneStream(DocumentUsageArea source, DocumentUsageArea destination)
        {
            if (_streams.TryGetValue(source, out var stream))
            {
                // Both areas map to the same stream object, not a copy, so removing either area
                // disposes the stream the other still holds.
                if (!_streams.TryAdd(destination, stream))
                    throw new InvalidOperationException("Destination stream already exists");
                return GetStream(destination);
            }

            throw new InvalidOperationException("Source stream doesn't exist");
        }

        public bool StreamExists(DocumentUsageArea usageArea)
        {
            return _streams.ContainsKey(usageArea);
        }

        public void Dispose()
        {
            foreach (var stream in _streams)
            {
                stream.Value.Dispose();
            }

            _streams.Clear();

            while (_abandonedStreams.TryTake(out var stream))
            {
                stream.Dispose();
            }
        }

        public RegistrableStream ModifyStream(DocumentUsageArea usageArea)
        {
            if (_streams.TryGetValue(usageArea, out var original))
            {
                // Locking the stream itself serialises the copy with PositionKeeperStream reads
                // and writes, which lock the same object.
                lock (original)
                {
                    var registrableStream = new RegistrableMemoryStream();
                    // The source position is saved and restored around the copy from offset zero,
                    // so other users of that stream are not moved.
                    var pos = original.Position;
                    original.Position = 0;
                    original.CopyTo(registrableStream);

                    _abandonedStreams.Add(_streams[usageArea]);
                    _streams[usageArea] = registrableStream;
                    original.Position = pos;
                    registrableStream.Position = 0;
                    return new PositionKeeperStream(registrableStream);
                }
            }

            throw new InvalidOperationException("There is no such stream.");
        }

        /// <summary>
        /// An area that is not present is ignored; one that is present is disposed as well as
        /// removed.
        /// </summary>
        public void RemoveStream(DocumentUsageArea area)
        {
            if (_streams.TryRemove(area, out var stream))
            {
                stream.Dispose();
            }
        }
    }
}
