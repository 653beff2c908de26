/*
 * Mirrors the context-menu clone and copy-structure commands on the objects view toolbar for a
 * single selected object. Build stores the selection in _selected and turns the miCreate button
 * into a submenu button whose items OnSubmenuRequested supplies, so that request works with the
 * object Build saw last. Copy buttons go after miCopy, and the paste button is appended only in a
 * context view. Clicks are dispatched by item name to the clone wizard or to the copy-structure
 * service, which holds the object remembered for pasting.
 */
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Toolbar;
using ProjectCloneWizard.Common;
using DynamicData;
using System.Linq;
using System.ComponentModel.Composition;
using System;

namespace ProjectCloneWizard
{
    [Export(typeof(IToolbar<ObjectsViewContext>))]
    public class ProjectCloneToolbar : ToolbarItemSubmenuHandler, IToolbar<ObjectsViewContext>
    {
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IProjectCloneCreator _projectCloneCreator;
        private readonly ICopyStructureService _copyStructureService;
        private readonly IIconsProvider _iconsProvider;

        /// <summary>
        /// Set by Build and read later by OnSubmenuRequested. It keeps its previous value when
        /// Build returns early for a selection that is not a single object.
        /// </summary>
        private IDataObject _selected;

        [ImportingConstructor]
        public ProjectCloneToolbar(
            IPilotDialogService pilotDialogService,
            ITabServiceProvider tabServiceProvider,
            IProjectCloneCreator projectCloneCreator,
            ICopyStructureService copyStructureService,
            IIconsProvider iconsProvider)
        {
            _tabServiceProvider = tabServiceProvider;
            _projectCloneCreator = projectCloneCreator;
            _copyStructureService = copyStructureService;
            _iconsProvider = iconsProvider;
        }

        public void Build(IToolbarBuilder builder, ObjectsViewContext context)
        {
            var objects = context.SelectedObjects.ToList();
            if (objects.Count != 1)
                return;

            _selected = objects.First();
            AddMenuCreate(builder);
            AddMenuCopy(builder);
            AddMenuPaste(builder, context);

        }

        /// <summary>
        /// async void as a click handler; a failed CopyStructure is reported in a message box.
        /// </summary>
        public async void OnToolbarItemClick(string name, ObjectsViewContext context)
        {
            // Reads the current selection again rather than using _selected. First relies on the
            // single selection Build required.
            if (name == "ProjectCloneStruct" || name == "ProjectClone")
            {
                var selected = context.SelectedObjects.First();
                _projectCloneCreator.ShowWizardDialog(selected);
            }
            if (name == "CopyStructureHereCommand")
            {
                var selected = context.SelectedObjects.First();
                await _copyStructureService.CopyStructureAndShow(_tabServiceProvider, selected, null);
            }
            if (name == "CopyStructureCommand")
            {
                var selectedObject = context.SelectedObjects.FirstOrDefault();
                _copyStructureService.SetElementToCopy(selectedObject);
            }
            if (name == "PasteStructureCommand")
            {
                var objectToCopy = _copyStructureService.GetElementToCopy();
                var selected = context.SelectedObjects.First();
                // The remembered object is copied into the selected one, whereas the copy-here
                // command passes null in that position.
                await _copyStructureService.CopyStructureAndShow(_tabServiceProvider, objectToCopy, selected);
            }
        }

        /// <summary>
        /// Positions follow the context-menu rule: Count when there is no smart-folder item,
        /// otherwise one before it, or Count - 1 when it comes first. With names [a,
        /// miCreateSmartfoldertype, b] the offset is 0.
        /// </summary>
        public override void OnSubmenuRequested(IToolbarBuilder builder)
        {
            var names = builder.ItemNames.ToList();
            var offset = names.Count;
            const string miCreateSmartFolderType = "miCreateSmartfoldertype";
            var index = names.IndexOf(miCreateSmartFolderType);
            if (index != -1)
            {
                offset = index == 0 ? names.Count - 1 : index - 1;
            }
            // Depends on Build having set _selected. Projects get the structure-only button and
            // other objects the plain template button.
            if (_selected.Type.IsProject)
                builder.AddButtonItem("ProjectCloneStruct", offset)
                    .WithHeader("Структура на основе шаблона")
                    .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
            else
                builder.AddButtonItem("ProjectClone", offset)
                    .WithHeader("На основе шаблона")
                    .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
        }

        private void AddMenuCreate(IToolbarBuilder builder)
        {
            var items = builder.ItemNames.ToList();
            if (!items.Contains("miCreate"))
                return;
            // WithMenu(this) makes this instance the submenu handler, so opening miCreate reaches
            // OnSubmenuRequested.
            builder.ReplaceMenuButtonItem("miCreate").WithMenu(this);
        }

        private void AddMenuCopy(IToolbarBuilder builder)
        {
            var offset = builder.ItemNames.IndexOf("miCopy");
            if (offset == -1)
                return;

            // Pre-incrementing places the two buttons right after miCopy, at offset + 1 and offset
            // + 2.
            builder.AddButtonItem("CopyStructureHereCommand", ++offset)
                .WithHeader("Скопировать структуру здесь")
                .WithIcon(_iconsProvider.GetCopyStructureHereIcon());
            builder.AddButtonItem("CopyStructureCommand", ++offset)
                .WithHeader("Копировать структуру")
                .WithIcon(_iconsProvider.GetCopyStructureIcon());
        }

        private void AddMenuPaste(IToolbarBuilder builder, ObjectsViewContext context)
        {
            // Added only when the context reports IsContext, and then at the end of the toolbar.
            // It is enabled only once an object has been remembered for copying.
            if (!context.IsContext)
                return;

            var offset = builder.ItemNames.Count();
            builder.AddButtonItem("PasteStructureCommand", offset)
                .WithHeader("Вставить структуру")
                .WithIcon(_iconsProvider.GetPasteStructureIcon())
                .WithIsEnabled(_copyStructureService.GetElementToCopy() != null);
        }
    }
}
