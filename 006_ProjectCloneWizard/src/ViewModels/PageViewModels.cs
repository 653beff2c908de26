using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using ProjectCloneWizard.Wizard;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Extensions;
using Welletec.Pilot.SDK.ObjectCard;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// A wizard page: the buttons' state and captions, which the wizard asks for.
    /// </summary>
    public abstract class WizardPageViewModel : PropertyChangedBase, IWizardNavigationService, IWizardCaptionProvider
    {
        protected WizardPageViewModel(CreationInfo creationInfo)
        {
            CreationInfo = creationInfo;
        }

        protected CreationInfo CreationInfo { get; }

        public event EventHandler UpdateState;
        public event EventHandler NavigateNext;

        public abstract string GetTitle();

        /// <summary>
        /// The kind (type title) of the chosen template.
        /// </summary>
        public virtual string GetTemplateName() => CreationInfo.Template?.Type.Title;

        public virtual bool CanGoNext() => true;
        public virtual bool CanGoBack() => true;
        public virtual string NextButtonCaption() => null;
        public virtual void Cancel() { }

        protected void RaiseUpdateState() => UpdateState?.Invoke(this, EventArgs.Empty);
        protected void RaiseNavigateNext() => NavigateNext?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Step 1: the element to use as the template, chosen in the tree from the root.
    /// </summary>
    public class SelectProjectTemplatePageViewModel : WizardPageViewModel, IDisposable
    {
        public SelectProjectTemplatePageViewModel(CreationInfo creationInfo, IDataObjectService dataObjectService)
            : base(creationInfo)
        {
            ObjectsTreeViewModel = new ObjectsTreeViewModel(dataObjectService, false);
            ObjectsTreeViewModel.SelectedItemChanged += (sender, args) =>
            {
                CreationInfo.Template = ObjectsTreeViewModel.SelectedItem?.Source;
                RaiseUpdateState();
            };
        }

        public ObjectsTreeViewModel ObjectsTreeViewModel { get; }

        public void Load() => ObjectsTreeViewModel.Load(SystemObjectIds.RootObjectId);

        public override string GetTitle() => "Шаг 1 из 4. Выберите элемент для использования в качестве шаблона";

        public override string GetTemplateName() => ObjectsTreeViewModel.SelectedItem?.Type.Title ?? string.Empty;

        public override bool CanGoBack() => false;

        /// <summary>
        /// The template must be mountable and of a type that the parent may hold.
        /// </summary>
        public override bool CanGoNext()
        {
            var selected = ObjectsTreeViewModel.SelectedItem;
            return selected != null && selected.Type.IsMountable
                   && CreationInfo.Parent != null && CreationInfo.Parent.Type.Children.Contains(selected.Type.Id);
        }

        public void Dispose() => ObjectsTreeViewModel.Dispose();
    }

    /// <summary>
    /// A tree of the template's children to check what is copied (steps 2 and 3).
    /// </summary>
    public abstract class TemplateTreePageViewModel : WizardPageViewModel, IDisposable
    {
        private readonly IDataObjectServiceFactory _factory;
        private Guid _templateId;

        protected TemplateTreePageViewModel(CreationInfo creationInfo, IDataObjectServiceFactory factory) : base(creationInfo)
        {
            _factory = factory;
        }

        public ObjectsTreeViewModel ObjectsTreeViewModel { get; private set; }

        /// <summary>
        /// Builds the tree of the chosen template; a later Load keeps it while the template is the
        /// same. Every level is loaded at once, so that all that stays checked is copied, expanded or
        /// not.
        /// </summary>
        public void Load()
        {
            if (ObjectsTreeViewModel != null && _templateId == CreationInfo.Template.Id)
                return;
            ObjectsTreeViewModel?.Dispose();
            _templateId = CreationInfo.Template.Id;
            ObjectsTreeViewModel = new ObjectsTreeViewModel(_factory.GetService(), true);
            ObjectsTreeViewModel.Load(CreationInfo.Template.Id);
            SetNodes(ObjectsTreeViewModel.Nodes);
            NotifyOfPropertyChanged(() => ObjectsTreeViewModel);
        }

        protected abstract void SetNodes(System.Collections.ObjectModel.ReadOnlyObservableCollection<NodeViewModel> nodes);

        public void Dispose() => ObjectsTreeViewModel?.Dispose();
    }

    public class ProjectCompositionPageViewModel : TemplateTreePageViewModel
    {
        public ProjectCompositionPageViewModel(CreationInfo creationInfo, IDataObjectServiceFactory factory) : base(creationInfo, factory)
        {
        }

        public bool CopyAccessForObjects
        {
            get => CreationInfo.CopyAccessForObjects;
            set => CreationInfo.CopyAccessForObjects = value;
        }

        public override string GetTitle() => "Шаг 2 из 4. Выберите необходимые элементы состава";

        protected override void SetNodes(System.Collections.ObjectModel.ReadOnlyObservableCollection<NodeViewModel> nodes) =>
            CreationInfo.ObjectsNodes = nodes;
    }

    public class FilesAndFolderPageViewModel : TemplateTreePageViewModel
    {
        public FilesAndFolderPageViewModel(CreationInfo creationInfo, IDataObjectServiceFactory factory) : base(creationInfo, factory)
        {
        }

        public bool CopyAccessForFiles
        {
            get => CreationInfo.CopyAccessForFiles;
            set => CreationInfo.CopyAccessForFiles = value;
        }

        public override string GetTitle() => "Шаг 3 из 4. Выберите необходимые файлы и папки";

        protected override void SetNodes(System.Collections.ObjectModel.ReadOnlyObservableCollection<NodeViewModel> nodes) =>
            CreationInfo.StorageNodes = nodes;
    }

    /// <summary>
    /// Step 4: the object card of the new element, filled with the template's values.
    /// </summary>
    public class ProjectCardPageViewModel : WizardPageViewModel
    {
        private readonly IObjectCardControlProvider _cardControlProvider;
        private IObjectCardControl _card;
        private Guid _templateId;

        public ProjectCardPageViewModel(CreationInfo creationInfo, IObjectCardControlProvider cardControlProvider) : base(creationInfo)
        {
            _cardControlProvider = cardControlProvider;
        }

        public object CardView => _card?.View;

        /// <summary>
        /// Keeps the card, and what the user typed, while the template is the same.
        /// </summary>
        public void LoadCard()
        {
            if (_card != null && _templateId == CreationInfo.Template.Id)
                return;
            _templateId = CreationInfo.Template.Id;
            _card = _cardControlProvider.GetNewObjectCardControl(CreationInfo.Template.Type, CreationInfo.Template.Attributes);
            NotifyOfPropertyChanged(() => CardView);
        }

        public override string GetTitle() => "Шаг 4 из 4. Заполните карточку объекта";

        public override string NextButtonCaption() => "Создать";

        /// <summary>
        /// The card's values become the new element's attributes when the wizard moves on.
        /// </summary>
        public override bool CanGoNext()
        {
            if (_card != null)
                CreationInfo.Attributes = _card.Values.ToDictionary(x => x.Key, x => DValue.GetDValue(x.Value));
            return true;
        }
    }

    /// <summary>
    /// Creates the copy of the template under the parent with the checked objects and files, then
    /// lets the wizard go on to the finish page.
    /// </summary>
    public class ProcessPageViewModel : WizardPageViewModel
    {
        private readonly IObjectModifier _modifier;
        private readonly IObjectsRepository _repository;
        private readonly IFileProvider _fileProvider;
        private bool _isCompleted;

        public ProcessPageViewModel(CreationInfo creationInfo, IObjectModifier modifier, IObjectsRepository repository, IFileProvider fileProvider)
            : base(creationInfo)
        {
            _modifier = modifier;
            _repository = repository;
            _fileProvider = fileProvider;
        }

        public override string GetTitle() => "Создание элемента";

        public override bool CanGoNext() => _isCompleted;

        public override bool CanGoBack() => false;

        public async Task Start()
        {
            try
            {
                var objectsNodes = Flatten(CreationInfo.ObjectsNodes);
                var storageNodes = Flatten(CreationInfo.StorageNodes);
                var allNodes = objectsNodes.Concat(storageNodes).ToList();
                var checkedIds = new HashSet<Guid>(allNodes.Where(n => n.IsChecked).Select(n => n.Id));
                var ids = allNodes.Select(n => n.Id).Distinct().ToList();
                var objects = (await AsyncMethodsExtensions.AsyncMethods.GetObjectsAsync(_repository, ids, CancellationToken.None))
                    .Where(o => checkedIds.Contains(o.Id)).ToList();

                var newIds = new Dictionary<Guid, Guid> { { CreationInfo.Template.Id, CreateRoot() } };
                var builders = new Dictionary<Guid, IObjectBuilder>();
                foreach (var obj in objects)
                    CreateCopy(obj, objects, newIds, builders);

                if (CreationInfo.CopyAccessForObjects)
                    CopyAccess(objectsNodes, objects, builders);
                if (CreationInfo.CopyAccessForFiles)
                    CopyAccess(storageNodes, objects, builders);

                _modifier.Apply();
                CreationInfo.ObjectIdToShow = newIds[CreationInfo.Template.Id];
            }
            catch (Exception e)
            {
                CreationInfo.Exception = e;
            }

            _isCompleted = true;
            RaiseUpdateState();
            RaiseNavigateNext();
        }

        /// <summary>
        /// Creates the copy of the template with the card's values and returns its id.
        /// </summary>
        protected virtual Guid CreateRoot()
        {
            var template = CreationInfo.Template;
            var id = Guid.NewGuid();
            var builder = ObjectCopier.CreateCopy(_modifier, id, CreationInfo.Parent.Id, _repository.GetType(template.Type.Name),
                template.IsSecret, CreationInfo.Attributes.Select(x => new KeyValuePair<string, object>(x.Key, x.Value?.Value)));
            CopyFiles(template, builder);
            return id;
        }

        /// <summary>
        /// A parent among the copied objects is created first; an object whose parent is not
        /// copied goes under the root.
        /// </summary>
        private void CreateCopy(IDataObject obj, IList<IDataObject> objects, IDictionary<Guid, Guid> newIds, IDictionary<Guid, IObjectBuilder> builders)
        {
            if (builders.ContainsKey(obj.Id))
                return;
            var parent = objects.FirstOrDefault(o => o.Id == obj.ParentId && o.Id != obj.Id);
            if (parent != null)
                CreateCopy(parent, objects, newIds, builders);

            var newId = Guid.NewGuid();
            var parentId = newIds.TryGetValue(obj.ParentId, out var id) ? id : newIds[CreationInfo.Template.Id];
            var builder = ObjectCopier.CreateCopy(_modifier, newId, parentId, obj.Type, obj.IsSecret, obj.Attributes);
            CopyFiles(obj, builder);
            newIds[obj.Id] = newId;
            builders[obj.Id] = builder;
        }

        private void CopyFiles(IDataObject source, IObjectBuilder builder)
        {
            foreach (var file in source.Files)
                builder.AddFile(file.Name, _fileProvider.OpenRead(file), file.Created, file.Accessed, file.Modified);
        }

        private static void CopyAccess(IList<NodeViewModel> nodes, IList<IDataObject> objects, IDictionary<Guid, IObjectBuilder> builders)
        {
            foreach (var obj in objects.Where(o => nodes.Any(n => n.Id == o.Id)))
            {
                foreach (var record in obj.Access2)
                {
                    var access = record.Access;
                    builders[obj.Id].AddAccessRecords(record.OrgUnitId, access.AccessLevel, access.ValidThrough,
                        AccessInheritance.NotInherited, access.Type, access.TypeIds);
                }
            }
        }

        private static IList<NodeViewModel> Flatten(IEnumerable<NodeViewModel> nodes)
        {
            return nodes == null
                ? new List<NodeViewModel>()
                : nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children))).ToList();
        }
    }

    /// <summary>
    /// For a project: the checked structure of the template goes into the project itself.
    /// </summary>
    public class UpdateStructProcessPageViewModel : ProcessPageViewModel
    {
        public UpdateStructProcessPageViewModel(CreationInfo creationInfo, IObjectModifier modifier, IObjectsRepository repository, IFileProvider fileProvider)
            : base(creationInfo, modifier, repository, fileProvider)
        {
        }

        public override string GetTitle() => "Добавление структуры";

        protected override Guid CreateRoot() => CreationInfo.Parent.Id;
    }

    /// <summary>
    /// The result: success, or the error of the process.
    /// </summary>
    public class FinishPageViewModel : WizardPageViewModel
    {
        private string _message;

        public FinishPageViewModel(CreationInfo creationInfo) : base(creationInfo)
        {
        }

        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                NotifyOfPropertyChanged(() => Message);
            }
        }

        public void Load()
        {
            Message = CreationInfo.Exception == null
                ? "Элемент успешно создан."
                : "Не удалось создать элемент: " + CreationInfo.Exception.Message;
        }

        public override string GetTitle() => "Готово";

        public override bool CanGoNext() => false;

        public override bool CanGoBack() => false;
    }
}
