/*
 * Exports the copy-structure, copy-here and paste-structure SVG icons, each read through
 * IconLoader; a missing resource yields null.
 */
using System.ComponentModel.Composition;

namespace ProjectCloneWizard.Common
{
    [Export(typeof(IIconsProvider))]
    public class IconsProvider : IIconsProvider
    {
        public byte[] GetCopyStructureHereIcon() => IconLoader.GetIcon("copy_structure_here.svg");

        public byte[] GetCopyStructureIcon() => IconLoader.GetIcon("copy_structure.svg");

        public byte[] GetPasteStructureIcon() => IconLoader.GetIcon("paste_structure.svg");
    }
}
