/*
 * Supplies raw image bytes for three copy and paste structure commands.
 */
namespace ProjectCloneWizard.Common
{
    public interface IIconsProvider
    {
        byte[] GetCopyStructureHereIcon();
        byte[] GetCopyStructureIcon();
        byte[] GetPasteStructureIcon();
    }
}
