/*
 * Checks for the exact, case-sensitive extension ".pdf", so "a.PDF" gives false.
 */
using System.IO;

namespace PdfStamper
{
    internal class FileExtensionHelper
    {
        public static bool IsPdfAlike(string filePath)
        {
            var extension = Path.GetExtension(filePath);
            return !string.IsNullOrEmpty(extension) && extension.Equals(".pdf");
        }
    }
}
