/*
 * Opens a non-modal wizard window that creates an element, or a structure when the selection is a
 * project, from a template under the selected object. The constructor stores the injected
 * services, sets up the color scheme and picks the menu icon. ShowWizardDialog sets a new
 * CreationInfo, then FillWizardPages builds the pages. Their view models all share that
 * CreationInfo, and some of them are registered in the shared disposables list. The list is then
 * moved to a per-window copy. When the window closes, the handler opens the created object in a
 * tab if the wizard succeeded, then disposes that copy.
 */
using System.ComponentModel.Composition;
using ProjectCloneWizard.ViewModels;
using ProjectCloneWizard.ObjectsTree;
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Controls.Windows.Tools;
using Welletec.Pilot.Themes;
using System.Windows.Media;

namespace ProjectCloneWizard.Common
{
    [Export(typeof(IProjectCloneCreator))]
    class ProjectCloneCreator : IProjectCloneCreator
    {
        private readonly IObjectsRepository _repository;
        private readonly IPilotDialogService _pilotDialogService;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private readonly IFileProvider _fileProvider;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IObjectModifier _modifier;
        /// <summary>
        /// Collects disposables for the wizard being built. It is emptied at the end of each
        /// ShowWizardDialog call, so it only ever holds the current window's items.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        /// <summary>
        /// Replaced on every ShowWizardDialog call, and the pages built by FillWizardPages read and
        /// write this same instance.
        /// </summary>
        private CreationInfo _creationInfo;
        private readonly IObjectCardControlProvider _cardControlProvider;

        public string Icon { get; }

        [ImportingConstructor]
        public ProjectCloneCreator(IObjectsRepository repository, IPilotDialogService pilotDialogService,
            IAttributeFormatParser attributeFormatParser, IObjectModifier modifier, IFileProvider fileProvider,
            ITabServiceProvider tabServiceProvider, IObjectCardControlProvider cardControlProvider)
        {
            this._cardControlProvider = cardControlProvider;

            this._repository = repository;
            this._pilotDialogService = pilotDialogService;
            _attributeFormatParser = attributeFormatParser;
            _fileProvider = fileProvider;
            _tabServiceProvider = tabServiceProvider;
            _modifier = modifier;
            // Runs before the icon choice. If the accent color string converts to null, the color
            // scheme is left uninitialized.
            InitColorScheme(pilotDialogService);

            // The dark icon is the default, and only the Jedi theme switches to the light one.
            Icon = "menu_icon_dark.svg";
            if (pilotDialogService.Theme == ThemeNames.Jedi)
            {
                Icon = "menu_icon_light.svg";
            }
        }

        /// <summary>
        /// Does nothing for a null selection. Each window keeps the creation info and the disposables
        /// of its own wizard.
        /// </summary>
        public void ShowWizardDialog(IDataObject selected)
        {
            if (selected == null)
            {
                return;
            }

            var title = "Мастер создания элемента по шаблону";
            if (selected.Type.IsProject)
            {
                title = "Мастер создания структуры по шаблону";
            }

            // Must be assigned before FillWizardPages, which reads Parent from this field to
            // decide which pages to add.
            this._creationInfo = new CreationInfo
            {
                Parent = selected
            };

            var wizard = new WizardControl();
            FillWizardPages(wizard);

            var dialog = new PureWindow
            {
                Content = wizard,
                Title = title,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                Width = 800,
                Height = 600,
                ShowInTaskbar = true,
                Uid = "ProjectCloneWizardWindow"
            };
            // Copying into locals lets the Closing handler keep this window's state even after a
            // later call replaces the field and clears the list.
            var creationInfo = this._creationInfo;
            var disposables = this._disposables.ToList();
            this._disposables.Clear();
            dialog.Closing += (sender, args) => DialogOnClosing(sender, creationInfo, disposables);
            dialog.Show();
        }

        private void DialogOnClosing(object sender, CreationInfo creationInfo, List<IDisposable> disposables)
        {
            var window = (PureWindow)sender;
            // Reads the success flag that was stored on the window through WindowExtensions.
            var wasOperationSuccess = (bool)window.GetValue(WindowExtensions.CloseNonModalWindowResultProperty);
            // The created object is opened only when an id was set, no exception was recorded and
            // the window reported success. Otherwise opening is skipped, but disposal still runs.
            if (creationInfo.ObjectIdToShow != default(Guid)
                && creationInfo.Exception == null
                && wasOperationSuccess)
            {
                this._tabServiceProvider.ShowElement(creationInfo.ObjectIdToShow);
            }

            // Disposes this wizard's data services and page view models.
            foreach (var disposable in disposables)
            {
                disposable?.Dispose();
            }
        }

        private void FillWizardPages(WizardControl view)
        {
            // For a project selection, the card page is left out and
            // UpdateStructProcessPageViewModel drives the process page instead of
            // ProcessPageViewModel.
            var isEditingProject = this._creationInfo.Parent.Type.IsProject;

            // The order in which pages are added is the wizard order: template, composition, files
            // and folders, the optional card, then process and finish.
            var filter = new ListViewFolderChildrenFilter(this._repository);
            var projectDataObjectService = new DataObjectService(this._repository, filter);
            this._disposables.Add(projectDataObjectService);
            var selectTemplateViewModel = new SelectProjectTemplatePageViewModel(this._creationInfo, projectDataObjectService);
            this._disposables.Add(selectTemplateViewModel);
            view.Pages.Add(new SelectProjectTemplatePage { DataContext = selectTemplateViewModel });

            var factory = new ListViewDataObjectServiceFactory(this._repository);
            var compositionViewModel = new ProjectCompositionPageViewModel(this._creationInfo, factory);
            this._disposables.Add(compositionViewModel);
            view.Pages.Add(new ProjectCompositionPage { DataContext = compositionViewModel });

            var storageDataObjectServiceFactory = new StorageDataObjectServiceFactory(this._repository);
            var filesAndFolderViewModel = new FilesAndFolderPageViewModel(this._creationInfo, storageDataObjectServiceFactory);
            this._disposables.Add(filesAndFolderViewModel);
            view.Pages.Add(new FilesAndFolderPage { DataContext = filesAndFolderViewModel });

            if (!isEditingProject)
            {
                var cardViewModel = new ProjectCardPageViewModel(_creationInfo, _cardControlProvider);
                view.Pages.Add(new ProjectCardPage { DataContext = cardViewModel });
            }

            ProcessPageViewModel processViewModel = isEditingProject
                ? new UpdateStructProcessPageViewModel(this._creationInfo, this._modifier, this._repository, this._fileProvider)
                : new ProcessPageViewModel(this._creationInfo, this._modifier, this._repository, this._fileProvider);
            view.Pages.Add(new ProcessPage { DataContext = processViewModel });

            var finishViewModel = new FinishPageViewModel(this._creationInfo);
            view.Pages.Add(new FinishPage { DataContext = finishViewModel });
        }

        private void InitColorScheme(IPilotDialogService pilotDialogService)
        {
            // ConvertFromString returns an object, so it is cast to Color only after the null
            // check.
            var color = ColorConverter.ConvertFromString(pilotDialogService.AccentColor);
            if (color == null)
            {
                return;
            }

            Welletec.Pilot.Theme.ColorScheme.ColorScheme.Initialize((Color) color, pilotDialogService.Theme);
        }
    }
}
