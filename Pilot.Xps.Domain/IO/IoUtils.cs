/*
 * Stream copy helpers for seekable streams: both rewind the source before and after copying and
 * leave the result at position 0. CopyStream also truncates the destination first, so no bytes
 * from older, longer content survive.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Pilot.Xps.Domain.IO
{
    class IoUtils
    {
        public static Stream CreateMemoryStream(Stream source)
        {
            source.Position = 0;

            var destination = new MemoryStream((int)source.Length);
            source.CopyTo(destination);

            destination.Position = 0;
            source.Position = 0;
            return destination;
        }

        public static void CopyStream(Stream source, Stream dest)
        {
            source.Position = 0;
            dest.SetLength(0);
            source.CopyTo(dest);
            source.Position = 0;
            dest.Position = 0;
        }
    }
}
