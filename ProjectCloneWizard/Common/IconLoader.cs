/*
 * Reads an icon embedded in this assembly under the Icons resource prefix and returns its bytes,
 * or null when no resource has that name.
 */
using System.IO;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// Reads the plug-in's icons, embedded as ProjectCloneWizard.Icons.&lt;file name&gt;.
    /// </summary>
    public static class IconLoader
    {
        public static byte[] GetIcon(string fileName)
        {
            using (var stream = typeof(IconLoader).Assembly.GetManifestResourceStream("ProjectCloneWizard.Icons." + fileName))
            {
                if (stream == null)
                    return null;
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
