using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    public static class CopyStructureServiceExtensions
    {
        /// <summary>
        /// Copies the structure and opens the copy; a failed copy is reported in a message box, so
        /// it never escapes an async void click handler.
        /// </summary>
        public static async Task CopyStructureAndShow(this ICopyStructureService service, ITabServiceProvider tabServiceProvider,
            IDataObject rootElement, IDataObject parent)
        {
            try
            {
                var id = await service.CopyStructure(rootElement, parent);
                tabServiceProvider.ShowElement(id);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Не удалось скопировать структуру: " + e.Message);
            }
        }
    }
}
