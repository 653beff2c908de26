using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using ProjectCloneWizard.Common;

namespace ProjectCloneWizard
{
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class ProjectCloneMenu : IMenu<ObjectsViewContext>
    {
        private readonly ProjectCloneCreator _projectCloneCreator;

        [ImportingConstructor]
        public ProjectCloneMenu(IObjectsRepository repository, IPilotDialogService pilotDialogService,
            IAttributeFormatParser attributeFormatParser, IObjectModifier modifier, IFileProvider fileProvider,
            ITabServiceProvider tabServiceProvider)
        {
            _projectCloneCreator = new ProjectCloneCreator(repository, pilotDialogService, attributeFormatParser,
                modifier, fileProvider, tabServiceProvider);
        }

        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            var objectsToAction = context.SelectedObjects.ToList();
            // Offered only for a single selection; OnMenuItemClick takes the first selected
            // object.
            if (objectsToAction.Count != 1)
                return;

            // Items go into the existing create submenu; without it the menu is left alone.
            if (!builder.ItemNames.ToList().Contains("miCreate"))
                return;

            var subMenu = builder.GetItem("miCreate");

            // Append by default; with the smart folder item at position 5, insert at 4.
            var index = subMenu.Count;

            var items = subMenu.ItemNames.ToList();
            var itemTodIdx = items.IndexOf("miCreateSmartfoldertype");
            if (itemTodIdx != -1)
                index = itemTodIdx - 1;

            var selectItem = objectsToAction.First();
            // The item name is ignored on click; both names open the same wizard for the
            // selection.
            if (selectItem.Type.IsProject)
            {
                subMenu.AddItem("ProjectCloneStruct", index)
                    .WithHeader("Структура на основе шаблона")
                    .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
                return;
            }

            subMenu.AddItem("ProjectClone", index)
                .WithHeader("На основе шаблона")
                .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
        }

        public void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            var selectedObject = context.SelectedObjects.First();
            _projectCloneCreator.ShowWizardDialog(selectedObject);
        }
    }
}
