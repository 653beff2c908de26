/*
 * Supplies a tmp folder under the application's base directory. It creates the folder on request
 * if absent, so callers can write into it at once.
 */
using System;
using System.IO;

namespace Pilot.Xps.Domain.Context
{
    internal class DirectoryProvider
    {
        private static string CurrentDirectory
        {
            get
            {
                var url = AppDomain.CurrentDomain.BaseDirectory;
                return url;
            }
        }

        public static string GetTempDirectory()
        {
            var tmpDirName = Path.Combine(CurrentDirectory, "tmp");
            if (!Directory.Exists(tmpDirName))
                Directory.CreateDirectory(tmpDirName);
            return tmpDirName;
        }
    }
}
