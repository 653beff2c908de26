using System.ComponentModel.Composition;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;
using ProjectCloneWizard.Common;

namespace ProjectCloneWizard
{
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    public class ProjectCloneToolbar : ToolbarItemSubmenuHandler, IToolbar<ObjectsViewContext>
    {
        private readonly ProjectCloneCreator _projectCloneCreator;

        [ImportingConstructor]
        public ProjectCloneToolbar(IObjectsRepository repository, IPilotDialogService pilotDialogService,
            IAttributeFormatParser attributeFormatParser, IObjectModifier modifier, IFileProvider fileProvider,
            ITabServiceProvider tabServiceProvider)
        {
            _projectCloneCreator = new ProjectCloneCreator(repository, pilotDialogService, attributeFormatParser,
                modifier, fileProvider, tabServiceProvider);
        }

        /// <summary>
        /// Set by Build from the single selected object; OnSubmenuRequested reads it, so Build must
        /// run first.
        /// </summary>
        private Data.DataObject _selected;

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            var objectsToAction = context.SelectedObjects.ToList();
            if (objectsToAction.Count != 1)
                return;

            _selected = new Data.DataObject(objectsToAction.First());

            // Only the existing create button is replaced; without it the toolbar stays unchanged.
            if (!builder.ItemNames.ToList().Contains("miCreate"))
                return;

            builder.ReplaceMenuButtonItem("miCreate").WithMenu(this);
        }

        public void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            var selectedObject = context.SelectedObjects.First();
            _projectCloneCreator.ShowWizardDialog(selectedObject);
        }

        public override void OnSubmenuRequested(IToolbarBuilder builder)
        {
            var items = builder.ItemNames.ToList();

            // The insert position defaults to the end; when the smart folder item exists, it is
            // one slot before it. For example, that item at index 4 gives 3.
            var index = items.Count;

            var itemTodIdx = items.IndexOf("miCreateSmartfoldertype");
            if (itemTodIdx != -1)
                index = itemTodIdx - 1;

            // Projects get the structure command, other objects the new-project command; both open
            // the same wizard.
            if (_selected.Type.IsProject)
            {
                builder.AddButtonItem("ProjectCloneStruct", index)
                    .WithHeader("Структура на основе шаблона")
                    .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
                return;
            }

            builder.AddButtonItem("ProjectClone", index)
                .WithHeader("На основе шаблона")
                .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
        }
    }
}
