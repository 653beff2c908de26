/*
 * Downloads an archived file into memory. It asks the archive API for the file's start position,
 * then requests consecutive chunks of at most 1 MiB until the given size is covered. The chunks
 * are appended in order.
 */
using System;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Pilot.Xps.Domain.Context
{
    public class FileLoader : IFileLoader
    {
        private static int CHUNK_SIZE = 1024 * 1024;
        private readonly IFileArchiveApi _fileArchiveApi;

        public FileLoader(IFileArchiveApi fileArchiveApi)
        {
            _fileArchiveApi = fileArchiveApi;
        }

        public byte[] Download(INFile inFile)
        {
            return Download(inFile.Id, inFile.Size);
        }

        public byte[] Download(Guid fileId, long size)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var startPosition = _fileArchiveApi.GetFilePosition(fileId);
                var bytesToDownload = size;
                // Example: size 2621440 gives requests of 1048576, 1048576 and 524288 bytes at
                // start, start+1048576 and start+2097152. The int cast is in range because it only
                // applies at or below CHUNK_SIZE. Size 0 returns an empty array.
                while (bytesToDownload > 0)
                {
                    var toGet = bytesToDownload > CHUNK_SIZE ? CHUNK_SIZE : (int)bytesToDownload;
                    var bytes = _fileArchiveApi.GetFileChunk(fileId, startPosition + (size - bytesToDownload), toGet);
                    writer.Write(bytes);
                    bytesToDownload -= toGet;
                }
                return stream.ToArray();
            }
        }

        private static string GetTempPath(string fileName)
        {
            return Path.Combine(DirectoryProvider.GetTempDirectory(), fileName);
        }
    }
}
