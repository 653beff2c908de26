/*
 * Opens images and fonts embedded in the assembly by prefixing the file name with its resource
 * folder path, for example "logo.png" becomes "PdfStamper.Resources.Images.logo.png". Null means
 * no resource has that exact name. The caller owns any stream returned.
 */
using System.IO;
using System.Reflection;

namespace PdfStamper.Resources
{
    class EmbeddedResources
    {
        public static Stream? GetEmbeddedImage(string image)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var manifestResourceName = "PdfStamper.Resources.Images." + image;
            return assembly.GetManifestResourceStream(manifestResourceName);
        }

        public static Stream? GetEmbeddedFont(string fontName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var manifestResourceName = "PdfStamper.Resources.Fonts." + fontName;
            return assembly.GetManifestResourceStream(manifestResourceName);
        }
    }
}
