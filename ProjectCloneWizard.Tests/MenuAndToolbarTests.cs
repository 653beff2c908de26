/*
 * Tests that the project-clone menu and toolbar insert their commands at the expected positions
 * among the client's items. It also checks that copying from the toolbar enables pasting in the
 * menu. Both are composed from one MEF container, so the toolbar click and the later menu build
 * share its parts.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Moq;
using NUnit.Framework;
using ProjectCloneWizard.Common;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    public class MenuAndToolbarTests
    {
        private IMenu<ObjectsViewContext> _menu;
        private IToolbar<ObjectsViewContext> _toolbar;
        private ObjectsViewContext _context;

        /// <summary>
        /// Composes the menu and the toolbar through their MEF exports, with the client's services
        /// mocked; the wizard creator and the views need WPF, so a mock stands in for the creator.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            var catalog = new TypeCatalog(typeof(ProjectCloneMenu), typeof(ProjectCloneToolbar), typeof(CopyStructureService), typeof(IconsProvider));
            var container = new CompositionContainer(catalog);
            // The creator mock answers only its icon name; the other services are bare mocks that
            // return defaults.
            container.ComposeExportedValue(Mock.Of<IProjectCloneCreator>(c => c.Icon == "menu_icon_dark.svg"));
            container.ComposeExportedValue(Mock.Of<ITabServiceProvider>());
            container.ComposeExportedValue(Mock.Of<IPilotDialogService>());
            container.ComposeExportedValue(Mock.Of<IObjectsRepository>());
            container.ComposeExportedValue(Mock.Of<IObjectModifier>());
            _menu = container.GetExportedValue<IMenu<ObjectsViewContext>>();
            _toolbar = container.GetExportedValue<IToolbar<ObjectsViewContext>>();
            // The default context has one selected object, shown as a context view.
            _context = new ObjectsViewContext { SelectedObjects = new[] { TestTools.GetIDataObjectMock().Object }, IsContext = true };
        }

        [Test]
        public void The_menu_places_its_items_and_enables_paste_after_copy()
        {
            // DefaultValue.Mock makes unset builder calls return mocks instead of null, so the
            // fluent chains in the code under test do not break.
            var createMenu = new Mock<IMenuBuilder> { DefaultValue = DefaultValue.Mock };
            createMenu.Setup(b => b.ItemNames).Returns(new[] { "miCreateFolder", "separator", "miCreateSmartfoldertype" });
            createMenu.Setup(b => b.Count).Returns(3);
            var menu = new Mock<IMenuBuilder> { DefaultValue = DefaultValue.Mock };
            menu.Setup(b => b.ItemNames).Returns(new[] { "miCreate", "miCopy", "miPaste", "miPasteAsShortcut", "miDelete" });
            menu.Setup(b => b.GetItem("miCreate")).Returns(createMenu.Object);
            var paste = new Mock<IMenuItemBuilder> { DefaultValue = DefaultValue.Mock };
            // Paste's fluent calls return the same mock, so the final WithIsEnabled call lands on
            // it and can be verified.
            menu.Setup(b => b.AddItem("PasteStructureCommand", 4)).Returns(paste.Object);
            paste.Setup(p => p.WithHeader(It.IsAny<string>())).Returns(paste.Object);
            paste.Setup(p => p.WithIcon(It.IsAny<byte[]>())).Returns(paste.Object);

            // With two selected objects, nothing may be added.
            _menu.Build(menu.Object, new ObjectsViewContext { SelectedObjects = _context.SelectedObjects.Concat(_context.SelectedObjects) });
            menu.Verify(b => b.AddItem(It.IsAny<string>(), It.IsAny<int>()), Times.Never);

            _menu.Build(menu.Object, _context);
            // The expected indexes follow the listed item names: ProjectClone right after
            // miCreateFolder, the two copy commands after miCopy, and paste after them.
            createMenu.Verify(b => b.AddItem("ProjectClone", 1));
            menu.Verify(b => b.AddItem("CopyStructureHereCommand", 2));
            menu.Verify(b => b.AddItem("CopyStructureCommand", 3));
            // Paste stays disabled until something has been copied.
            paste.Verify(p => p.WithIsEnabled(false));

            // The copy made through the toolbar must be seen by the next menu build.
            _toolbar.OnToolbarItemClick("CopyStructureCommand", _context);
            _menu.Build(menu.Object, _context);
            paste.Verify(p => p.WithIsEnabled(true));
        }

        [Test]
        public void The_toolbar_places_its_items_and_fills_the_create_submenu()
        {
            var toolbar = new Mock<IToolbarBuilder> { DefaultValue = DefaultValue.Mock };
            toolbar.Setup(b => b.ItemNames).Returns(new[] { "miCreate", "miCopy", "miDelete" });
            var createButton = new Mock<IToolbarMenuButtonItemBuilder>();
            toolbar.Setup(b => b.ReplaceMenuButtonItem("miCreate")).Returns(createButton.Object);

            _toolbar.Build(toolbar.Object, _context);

            // Both copy commands follow miCopy, and paste is also expected at index 3.
            toolbar.Verify(b => b.AddButtonItem("CopyStructureHereCommand", 2));
            toolbar.Verify(b => b.AddButtonItem("CopyStructureCommand", 3));
            toolbar.Verify(b => b.AddButtonItem("PasteStructureCommand", 3));
            // The toolbar itself handles the create button's submenu.
            createButton.Verify(b => b.WithMenu((ToolbarItemSubmenuHandler)_toolbar));

            var submenu = new Mock<IToolbarBuilder> { DefaultValue = DefaultValue.Mock };
            submenu.Setup(b => b.ItemNames).Returns(new[] { "miCreateFolder" });
            ((ToolbarItemSubmenuHandler)_toolbar).OnSubmenuRequested(submenu.Object);
            // The submenu request must put ProjectClone right after miCreateFolder.
            submenu.Verify(b => b.AddButtonItem("ProjectClone", 1));
        }
    }
}
