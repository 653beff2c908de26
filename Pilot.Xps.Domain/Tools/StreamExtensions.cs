/*
 * Rewinds a seekable stream to position 0 and returns ToByteArray of it.
 */
using System.IO;
using Welletec.Pilot.Transport;

namespace Pilot.Xps.Domain.Tools
{
    static class StreamExtensions
    {
        public static byte[] ReadFully(this Stream input)
        {
            input.Position = 0;
            return input.ToByteArray();
        }
    }
}
