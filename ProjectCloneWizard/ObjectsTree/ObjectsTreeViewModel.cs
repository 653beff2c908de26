/*
 * Turns the flat object cache of an IDataObjectService into a lazily built tree of NodeViewModel
 * items for binding. DynamicData groups the cache by ParentId and each node wraps one tree node. A
 * node's child view models are created only once its parent is expanded, and at that point the
 * node also asks the service to load the next level of objects. Check state moves up to ancestors
 * when set and down to loaded children when cleared. ObjectsTreeViewModel owns the service,
 * exposes the sorted top-level nodes, and runs expand, collapse and check commands by walking the
 * children bound at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.Tools;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using ProjectCloneWizard.Common;
using Welletec.Pilot.SDK;
using Pilot.Xps.Domain.Windows;
using Node = DynamicData.Node<Welletec.Pilot.SDK.IDataObject, System.Guid>;

namespace ProjectCloneWizard.ObjectsTree
{
    public class NodeViewModel : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly Node _node;
        private ReadOnlyObservableCollection<NodeViewModel> _children;
        private bool _isExpanded;
        private readonly IDisposable _cleanUp;
        /// <summary>
        /// Nodes start checked; the constructor may then copy the parent's state or clear it for
        /// file-only types.
        /// </summary>
        private bool _isChecked = true;

        public NodeViewModel(Node node, IDataObjectService dataObjectService, bool isExpand, NodeViewModel parent = null)
        {
            _node = node;
            Parent = parent;

            if (Parent.HasValue)
            {
                // Goes through the setter: true re-checks the parent, and false clears nothing
                // because Children is still null here.
                IsChecked = Parent.Value.IsChecked;
            }

            // A type with no child types that has files and is not an ECM document starts
            // unchecked. The value is written straight to the field, so no change is raised and no
            // parent is touched.
            if (node.Item.Type.Children.Count == 0 && node.Item.Type.HasFiles && !node.Item.Type.IsEcmDocument)
            {
                _isChecked = false;
            }

            // Lazy, so child view models, their sort and their binding to _children exist only
            // after the expander fires. Until then Children is null, which is why the walkers
            // below test for null.
            var childrenLoader = new Lazy<IDisposable>(() =>
                node.Children.Connect()
                    .Transform(x => new NodeViewModel(x, dataObjectService, isExpand, this))
                    .Sort(new NodeViewModelComparer())
                    .Bind(out _children)
                    .DisposeMany()
                    .Subscribe());

            // Roots load at once; any other node waits for its parent's IsExpanded to turn true,
            // so a node fetches its own children one level ahead of what the user has opened.
            IObservable<bool> whenExpanded = node.IsRoot ? Observable.Return(true) : Parent.Value.WhenValueChanged(x => x.IsExpanded);

            if (isExpand)
            {
                // With isExpand every node reaches the expander immediately, so the whole subtree
                // is requested as each level arrives.
                whenExpanded = Observable.Return(true);
            }

            // Take(1) makes the load happen once per node, however often the parent is expanded
            // and collapsed.
            var expander = whenExpanded
                .Where(isExpanded => isExpanded)
                .Take(1)
                .Subscribe(x =>
                {
                    // The empty callback ignores the no-children case. Loaded children enter the
                    // shared cache and land under this node because their ParentId matches it.
                    dataObjectService.GetElementStructureAsync(node.Item.Id, () => { }, false);
                    _ = childrenLoader.Value; //start children loader
                });

            // The children loader is disposed only if it was created, so cleanup of a node that
            // was never expanded does not create it. DisposeMany then disposes its child view
            // models too.
            _cleanUp = Disposable.Create(() =>
            {
                expander.Dispose();
                if (childrenLoader.IsValueCreated)
                {
                    childrenLoader.Value.Dispose();
                }
            });
        }

        public Guid Id => _node.Item.Id;

        public IDataObject Source => _node.Item;

        public string Title => _node.Item.GetTitle();

        public byte[] Icon => _node.Item.Type.SvgIcon;

        public int Sort => _node.Item.Type.Sort;

        public Optional<NodeViewModel> Parent { get; }

        public ReadOnlyObservableCollection<NodeViewModel> Children => _children;

        public IType Type => _node.Item.Type;

        public IDictionary<string, object> Attributes => _node.Item.Attributes;

        public ReadOnlyCollection<IAccessRecord> Access => _node.Item.Access2;

        public bool IsSecret => _node.Item.IsSecret;


        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetAndRaise(ref _isExpanded, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Checking climbs the parent chain before this node's own value is stored, with
                // each ancestor's setter continuing upward.
                if (value)
                {
                    if (Parent.HasValue)
                    {
                        Parent.Value.IsChecked = true;
                    }
                }

                // Clearing reaches only children already bound; nodes bound later take the
                // parent's state in their constructor instead.
                if (!value && Children != null)
                {
                    foreach (var child in Children)
                    {
                        child.IsChecked = false;
                    }
                }

                SetAndRaise(ref _isChecked, value);
            }
        }

        public void Dispose() => _cleanUp.Dispose();
    }

    internal class NodeViewModelComparer : IComparer<NodeViewModel>
    {
        private readonly int _direction;


        public NodeViewModelComparer(bool ascending = true)
        {
            _direction = ascending ? 1 : -1;
        }

        public int Compare(NodeViewModel x, NodeViewModel y)
        {
            return DoCompare(x, y);
        }

        public int DoCompare(NodeViewModel x, NodeViewModel y)
        {
            // Type.Sort decides first and ignores _direction; only the natural title order and the
            // hash tie-break are reversed when descending.
            var sortResult = x.Type.Sort.CompareTo(y.Type.Sort);
            if (sortResult != 0)
            {
                return sortResult;
            }

            sortResult = NaturalComparer.Compare(x.Title, y.Title);
            if (sortResult != 0)
            {
                return _direction*sortResult;
            }

            // Last step so that two nodes with equal sort and title don't compare as equal.
            return _direction*(x.GetHashCode() - y.GetHashCode());
        }
    }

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
            // The service is disposed with this view model, which therefore owns it.
            cleanUp.Add(_dataObjectService);

            // The cache is shaped into a tree by ParentId, and objects whose parent isn't in the
            // cache become top-level nodes. These are wrapped, sorted and bound to Nodes, and
            // every change set or completion clears IsLoading.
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

        public void Load(Guid id)
        {
            // Nodes.Any blocks a second load here; LoadItem has no such check.
            if (Nodes.Any())
            {
                // do not load if already loaded
                return;
            }

            IsLoading = true;
            // With isAddParent false the object itself isn't cached, so its children become the
            // top-level nodes. The callback clears IsLoading when the object has no children.
            _dataObjectService.GetElementStructureAsync(id, () => IsLoading = false, false);
        }

        public void LoadItem(Guid id, bool isAddParent)
        {
            IsLoading = true;
            // With isAddParent true the object enters the cache too and becomes a top-level node
            // holding its children.
            _dataObjectService.GetElementStructureAsync(id, () => IsLoading = false, isAddParent);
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

        private void SetIsExpanded(NodeViewModel parent, bool isExpanded)
        {
            // Children is null until the node's loader starts, so unloaded branches are skipped,
            // and nodes bound after this call keep their own state.
            if (parent.Children == null)
            {
                return;
            }

            foreach (var node in parent.Children)
            {
                node.IsExpanded = isExpanded;
                SetIsExpanded(node, isExpanded);
            }

            // The parent is set last; setting it to true starts the expanders of its children,
            // which load their own children.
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

        private void CheckOnlyFolders()
        {
            // Starts from all unchecked, so non-folder nodes stay cleared.
            UncheckAll();

            foreach (var node in Nodes)
            {
                SetIsChecked(node, true, true);
            }
        }

        private void SetIsChecked(NodeViewModel parent, bool isChecked, bool foldersOnly)
        {
            if (parent.Children == null)
            {
                return;
            }

            foreach (var node in parent.Children)
            {
                // In folder mode the recursion stops at non-folder nodes, so folders beneath them
                // stay unchecked. Checking a folder also checks its ancestors through the setter.
                if (!foldersOnly || node.Type.IsFolder())
                {
                    node.IsChecked = isChecked;
                    SetIsChecked(node, isChecked, foldersOnly);
                }
            }

            // Top-level nodes are set whatever their type, even in folder mode.
            parent.IsChecked = isChecked;
        }
    }
}
