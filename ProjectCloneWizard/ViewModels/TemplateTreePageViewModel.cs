using System;
using System.Collections.ObjectModel;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.ObjectsTree;

namespace ProjectCloneWizard.ViewModels
{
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

        protected abstract void SetNodes(ReadOnlyObservableCollection<NodeViewModel> nodes);

        public void Dispose() => ObjectsTreeViewModel?.Dispose();
    }
}
