/*
 * Adds template-clone and structure copy/paste entries to the objects view context menu when
 * exactly one object is selected, and routes their clicks to the clone wizard or the
 * copy-structure service. Build places each group relative to an existing menu entry and skips the
 * group when that anchor entry is absent. Copying remembers the selected object in the
 * copy-structure service. Pasting later reads that object back and copies it into the object
 * selected at that time, so the two commands share state only through the service.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using DynamicData;
using ProjectCloneWizard.Common;
using System.Linq;
using System;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Exported through MEF so the host picks this class up as a context-menu handler for the
    /// objects view.
    /// </summary>
    [Export(typeof(IMenu<ObjectsViewContext>))]
    public class ProjectCloneMenu : IMenu<ObjectsViewContext>
    {
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly ICopyStructureService _copyStructureService;
        private readonly IIconsProvider _iconsProvider;
        private readonly IProjectCloneCreator _projectCloneCreator;

        [ImportingConstructor]
        public ProjectCloneMenu(
            ITabServiceProvider tabServiceProvider,
            IProjectCloneCreator projectCloneCreator,
            ICopyStructureService copyStructureService,
            IIconsProvider iconsProvider)
        {
            _tabServiceProvider = tabServiceProvider;
            _copyStructureService = copyStructureService;
            _iconsProvider = iconsProvider;
            _projectCloneCreator = projectCloneCreator;
        }


        public void Build(IMenuBuilder builder, ObjectsViewContext context)
        {
            var objects = context.SelectedObjects.ToList();
            // Zero or several selected objects add no items at all.
            if (objects.Count != 1)
                return;
            AddMenuCreate(builder, objects);
            AddMenuCopy(builder);
            AddMenuPaste(builder);
        }

        /// <summary>
        /// Dispatches on the item names Build adds. Each branch reads the selection again with
        /// First and relies on the single selection Build required.
        /// </summary>
        public async void OnMenuItemClick(string name, ObjectsViewContext context)
        {
            if (name == "ProjectCloneStruct" || name == "ProjectClone")
            {
                var selected = context.SelectedObjects.First();
                _projectCloneCreator.ShowWizardDialog(selected);
            }
            if (name == "CopyStructureHereCommand")
            {
                var selected = context.SelectedObjects.First();
                // Passing null as the last argument is what separates copying in place from
                // pasting, which passes the selected object there.
                await _copyStructureService.CopyStructureAndShow(_tabServiceProvider, selected, null);
            }
            if (name == "CopyStructureCommand")
            {
                var selectedObject = context.SelectedObjects.FirstOrDefault();
                _copyStructureService.SetElementToCopy(selectedObject);
            }
            if (name == "PasteStructureCommand")
            {
                // Pastes the object remembered by CopyStructureCommand. The menu item is enabled
                // only when such an object exists.
                var objectToCopy = _copyStructureService.GetElementToCopy();
                var selected = context.SelectedObjects.First();
                await _copyStructureService.CopyStructureAndShow(_tabServiceProvider, objectToCopy, selected);
            }
        }


        private void AddMenuCreate(IMenuBuilder builder, List<IDataObject> objects)
        {
            var items = builder.ItemNames.ToList();
            if (!items.Contains("miCreate"))
                return;
            var subMenu = builder.GetItem("miCreate");
            // Without the smart-folder item the new entry goes at the submenu's Count. With it,
            // the position is one before that item, or Count - 1 when it is first. For five items
            // with the smart-folder item at index 3 the offset is 2, and at index 0 it is 4.
            var offset = subMenu.Count;
            const string miCreateSmartFolderType = "miCreateSmartfoldertype";
            var subMenuItems = subMenu.ItemNames.ToList();
            var index = subMenuItems.IndexOf(miCreateSmartFolderType);
            if (index != -1)
            {
                offset = index == 0 ? subMenu.Count - 1 : index - 1;
            }
            // Projects get the structure-only entry and other objects the plain template entry.
            // Both open the same wizard when clicked.
            if (objects.First().Type.IsProject)
                subMenu.AddItem("ProjectCloneStruct", offset)
                .WithHeader("Структура на основе шаблона")
                .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));
            else
                subMenu.AddItem("ProjectClone", offset)
                .WithHeader("На основе шаблона")
                .WithIcon(IconLoader.GetIcon(_projectCloneCreator.Icon));

        }

        private void AddMenuCopy(IMenuBuilder builder)
        {
            var offset = builder.ItemNames.IndexOf("miCopy");
            if (offset == -1)
                return;

            // Pre-incrementing puts the two items in the next two positions after miCopy: with
            // miCopy at 2 they get 3 and 4.
            builder.AddItem("CopyStructureHereCommand", ++offset)
                .WithHeader("Скопировать структуру здесь")
                .WithIcon(_iconsProvider.GetCopyStructureHereIcon());
            builder.AddItem("CopyStructureCommand", ++offset)
                .WithHeader("Копировать структуру")
                .WithIcon(_iconsProvider.GetCopyStructureIcon());
        }

        private void AddMenuPaste(IMenuBuilder builder)
        {
            var offset = builder.ItemNames.IndexOf("miPasteAsShortcut");
            if (offset == -1)
                return;
            // Enabled only after CopyStructureCommand has stored an object.
            builder.AddItem("PasteStructureCommand", ++offset)
                .WithHeader("Вставить структуру")
                .WithIcon(_iconsProvider.GetPasteStructureIcon())
                .WithIsEnabled(_copyStructureService.GetElementToCopy() != null);
        }


    }
}
