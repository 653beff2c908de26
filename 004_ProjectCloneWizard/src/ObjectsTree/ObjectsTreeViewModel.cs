using System;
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
using Node = DynamicData.Node<ProjectCloneWizard.Data.DataObject, System.Guid>;

namespace ProjectCloneWizard.ObjectsTree
{
    /// <summary>
    /// Tree node that loads its children only when it first becomes expanded. Root nodes, or every
    /// node when isExpand is set, load immediately.
    /// </summary>
    public class NodeViewModel : AbstractNotifyPropertyChanged, IDisposable
    {
        private readonly Node _node;
        private ReadOnlyObservableCollection<NodeViewModel> _children;
        private bool _isExpanded;
        private readonly IDisposable _cleanUp;
        private bool _isChecked = true;

        public NodeViewModel(Node node, IDataObjectService dataObjectService, bool isExpand, NodeViewModel parent = null)
        {
            _node = node;
            Parent = parent;

            // Assigned through the property, so checking a node also checks its ancestors.
            if (Parent.HasValue)
            {
                IsChecked = Parent.Value.IsChecked;
            }

            // Runs after the parent's state is copied: a type with files, no child types and not
            // an ECM document always starts unchecked. It is set on the field directly, so no
            // notification fires and nothing propagates.
            if (node.Item.Type.Children.Count == 0 && node.Item.Type.HasFiles && !node.Item.Type.IsEcmDocument)
            {
                _isChecked = false;
            }

            // The children pipeline is built lazily. Until it starts, Children stays null. It
            // binds the sorted child view models into _children, and DisposeMany disposes each
            // removed child.
            var childrenLoader = new Lazy<IDisposable>(() =>
                node.Children.Connect()
                    .Transform(x => new NodeViewModel(x, dataObjectService, isExpand, this))
                    .Sort(new NodeViewModelComparer())
                    .Bind(out _children)
                    .DisposeMany()
                    .Subscribe());

            // A non-root node waits for its parent to be expanded, so its own children are fetched
            // one level ahead of what is visible.
            IObservable<bool> whenExpanded = node.IsRoot ? Observable.Return(true) : Parent.Value.WhenValueChanged(x => x.IsExpanded);

            if (isExpand)
            {
                whenExpanded = Observable.Return(true);
            }

            var expander = whenExpanded
                .Where(isExpanded => isExpanded)
                .Take(1)
                .Subscribe(x =>
                {
                    // Only this node's children are requested; the node itself is not added again.
                    dataObjectService.Load(node.Item.Id, () => { }, false);
                    var childrenSubscription = childrenLoader.Value; //start children loader
                });

            _cleanUp = Disposable.Create(() =>
            {
                expander.Dispose();
                // Checked so that disposing a node that never expanded does not start the pipeline
                // just to dispose it.
                if (childrenLoader.IsValueCreated)
                {
                    childrenLoader.Value.Dispose();
                }
            });
        }

        public Guid Id => _node.Item.Id;

        public string Title => _node.Item.Title;

        public byte[] Icon => _node.Item.Icon;

        public int Sort => _node.Item.Sort;

        public Optional<NodeViewModel> Parent { get; }

        public ReadOnlyObservableCollection<NodeViewModel> Children => _children;

        public DataType Type => _node.Item.Type;

        public System.Collections.Generic.IDictionary<string, object> Attributes => _node.Item.Attributes;

        public System.Collections.ObjectModel.ReadOnlyCollection<AccessRecord> Access => _node.Item.Access;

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
                // Checking propagates upward so every checked node has checked ancestors.
                // Unchecking propagates down only to children already loaded.
                if (value)
                {
                    if (Parent.HasValue)
                    {
                        Parent.Value.IsChecked = true;
                    }
                }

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

    internal class NodeViewModelComparer : System.Collections.Generic.IComparer<NodeViewModel>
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

        /// <summary>
        /// Orders first by type Sort, always ascending, then by title through NaturalComparer,
        /// where _direction applies.
        /// </summary>
        public int DoCompare(NodeViewModel x, NodeViewModel y)
        {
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

            // Distinct nodes with the same type and title are ordered by hash code rather than
            // reported as equal.
            return _direction*(x.GetHashCode() - y.GetHashCode());
        }
    }
}
