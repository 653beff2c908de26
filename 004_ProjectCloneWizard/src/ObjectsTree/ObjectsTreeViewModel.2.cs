using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using Microsoft.Practices.Prism.Commands;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;

namespace ProjectCloneWizard.ObjectsTree
{
    /// <summary>
    /// View model for the object tree: builds nodes from the data service as a sorted tree and runs
    /// the expand, collapse and check commands over it.
    /// </summary>
    public class ObjectsTreeViewModel : AbstractNotifyPropertyChanged, IDisposable
    {
        #region Fields

        private readonly ReadOnlyObservableCollection<NodeViewModel> _nodes;
        private readonly IDataObjectService _dataObjectService;
        private readonly IDisposable _cleanUp;
        private readonly DelegateCommand _collapseAllCommand;
        private readonly DelegateCommand _expandAllCommand;
        private readonly DelegateCommand _checkAllCommand;
        private readonly DelegateCommand _uncheckAllCommand;
        private readonly DelegateCommand _checkOnlyFoldersCommand;

        private NodeViewModel _selectedItem;
        private bool _isLoading;

        #endregion

        #region ctor

        public ObjectsTreeViewModel(IDataObjectService dataObjectService, bool isExpand)
        {
            _collapseAllCommand = new DelegateCommand(CollapseAll);
            _expandAllCommand = new DelegateCommand(ExpandAll);
            _checkAllCommand = new DelegateCommand(CheckAll);
            _uncheckAllCommand = new DelegateCommand(UncheckAll);
            _checkOnlyFoldersCommand = new DelegateCommand(CheckOnlyFolders);

            ToolbarItemsSource = new ObservableCollection<object>();

            var cleanUp = new CompositeDisposable();

            _dataObjectService = dataObjectService;
            // The service goes into the same disposable as the pipeline, so disposing this view
            // model also disposes the service passed in.
            cleanUp.Add(_dataObjectService);

            // Flat objects become a tree keyed by ParentId, each node is wrapped in a view model,
            // and only roots are bound to Nodes; DisposeMany disposes node view models as they
            // leave the set.
            var loader = _dataObjectService.DataObjects.Connect()
                .TransformToTree(o => o.ParentId)
                .Transform(node => new NodeViewModel(node, _dataObjectService, isExpand))
                .Sort(new NodeViewModelComparer(true))
                .Bind(out _nodes)
                .DisposeMany()
                .Subscribe(o => IsLoading = false, () => IsLoading = false);

            cleanUp.Add(loader);

            _cleanUp = cleanUp;
        }

        #endregion

        public ObservableCollection<object> ToolbarItemsSource { get; }

        #region Properties

        public ReadOnlyObservableCollection<NodeViewModel> Nodes => _nodes;
        public ICommand CollapseAllCommand => _collapseAllCommand;
        public ICommand ExpandAllCommand => _expandAllCommand;
        public ICommand CheckAllCommand => _checkAllCommand;
        public ICommand UncheckAllCommand => _uncheckAllCommand;
        public ICommand CheckOnlyFoldersCommand => _checkOnlyFoldersCommand;

        public NodeViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        #endregion

        public event EventHandler SelectedItemChanged;

        /// <summary>
        /// Only the first call loads; once any root node exists, later calls return without
        /// touching the service.
        /// </summary>
        public void Load(Guid id)
        {
            if (Nodes.Any())
            {
                // do not load if already loaded
                return;
            }

            IsLoading = true;
            _dataObjectService.Load(id, () => IsLoading = false, false);
        }

        /// <summary>
        /// Unlike Load, this always asks the service, even when nodes already exist.
        /// </summary>
        public void LoadItem(Guid id, bool isAddParent)
        {
            IsLoading = true;
            _dataObjectService.Load(id, () => IsLoading = false, isAddParent);
        }

        public void Dispose()
            => _cleanUp.Dispose();

        private void CollapseAll()
        {
            foreach (var node in Nodes)
            {
                SetIsExpanded(node, false);
            }
        }

        private void ExpandAll()
        {
            foreach (var node in Nodes)
            {
                SetIsExpanded(node, true);
            }
        }

        /// <summary>
        /// Children are set before the parent, depth first; a node whose Children is null is left
        /// as it is, itself included.
        /// </summary>
        private void SetIsExpanded(NodeViewModel parent, bool isExpanded)
        {
            if (parent.Children == null)
            {
                return;
            }

            foreach (var node in parent.Children)
            {
                node.IsExpanded = isExpanded;
                SetIsExpanded(node, isExpanded);
            }

            parent.IsExpanded = isExpanded;
        }

        private void UncheckAll()
        {
            foreach (var node in Nodes)
            {
                SetIsChecked(node, false, false);
            }
        }

        private void CheckAll()
        {
            foreach (var node in Nodes)
            {
                SetIsChecked(node, true, false);
            }
        }

        /// <summary>
        /// Unchecking first is needed because the folder pass only touches folders and would leave
        /// earlier ticked documents ticked.
        /// </summary>
        private void CheckOnlyFolders()
        {
            UncheckAll();

            foreach (var node in Nodes)
            {
                SetIsChecked(node, true, true);
            }
        }

        /// <summary>
        /// With foldersOnly, recursion stops at a non-folder child, so folders below a document
        /// stay unchecked; the parent itself is set whatever its type, but only when Children is
        /// not null.
        /// </summary>
        private void SetIsChecked(NodeViewModel parent, bool isChecked, bool foldersOnly)
        {
            if (parent.Children == null)
            {
                return;
            }

            foreach (var node in parent.Children)
            {
                if (!foldersOnly || node.Type.IsFolder())
                {
                    node.IsChecked = isChecked;
                    SetIsChecked(node, isChecked, foldersOnly);
                }
            }

            parent.IsChecked = isChecked;
        }
    }
}
