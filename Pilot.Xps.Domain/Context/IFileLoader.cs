/*
 * Reads whole archived files into byte arrays, by file record or id.
 */
using System;
using Welletec.Pilot.DataClasses;

namespace Pilot.Xps.Domain.Context
{
    public interface IFileLoader
    {
        byte[] Download(INFile inFile);
        byte[] Download(Guid fileId, long size);
    }
}
