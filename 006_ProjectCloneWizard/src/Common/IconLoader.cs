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

    [System.ComponentModel.Composition.Export(typeof(IIconsProvider))]
    public class IconsProvider : IIconsProvider
    {
        public byte[] GetCopyStructureHereIcon() => IconLoader.GetIcon("copy_structure_here.svg");

        public byte[] GetCopyStructureIcon() => IconLoader.GetIcon("copy_structure.svg");

        public byte[] GetPasteStructureIcon() => IconLoader.GetIcon("paste_structure.svg");
    }
}
