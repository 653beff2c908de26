/*
 * Builds the copy in one pass: it flattens both trees, loads the checked objects, creates the
 * root, then each checked object under its parent's copy, optionally copies access records, and
 * commits with one Apply. Any exception is stored in CreationInfo rather than thrown. Start always
 * ends by marking the page complete and navigating next, so the finish page reports either
 * outcome. CreateRoot is virtual, and the id it returns is both where objects without a copied
 * parent go and what is shown afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.ObjectsTree;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Extensions;

namespace ProjectCloneWizard.ViewModels
{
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
                // A tree that was never set is null and flattens to nothing.
                var objectsNodes = Flatten(CreationInfo.ObjectsNodes);
                var storageNodes = Flatten(CreationInfo.StorageNodes);
                var allNodes = objectsNodes.Concat(storageNodes).ToList();
                var checkedIds = new HashSet<Guid>(allNodes.Where(n => n.IsChecked).Select(n => n.Id));
                // Every node's id is requested and only checked objects are kept; Distinct drops
                // an id that appears in both trees.
                var ids = allNodes.Select(n => n.Id).Distinct().ToList();
                var objects = (await AsyncMethodsExtensions.AsyncMethods.GetObjectsAsync(_repository, ids, CancellationToken.None))
                    .Where(o => checkedIds.Contains(o.Id)).ToList();

                // Seeding the template's id with the root's id makes the template's direct
                // children land under the root.
                var newIds = new Dictionary<Guid, Guid> { { CreationInfo.Template.Id, CreateRoot() } };
                var builders = new Dictionary<Guid, IObjectBuilder>();
                // Objects arrive in any order; the recursion in CreateCopy and the builders map
                // create each one once, after its parent.
                foreach (var obj in objects)
                    CreateCopy(obj, objects, newIds, builders);

                if (CreationInfo.CopyAccessForObjects)
                    CopyAccess(objectsNodes, objects, builders);
                if (CreationInfo.CopyAccessForFiles)
                    CopyAccess(storageNodes, objects, builders);

                // ObjectIdToShow is assigned only after Apply succeeds, so after a failure it
                // keeps its earlier value.
                _modifier.Apply();
                CreationInfo.ObjectIdToShow = newIds[CreationInfo.Template.Id];
            }
            catch (Exception e)
            {
                // Failures from loading, creating or Apply all end up here for the finish page.
                CreationInfo.Exception = e;
            }

            // Reached after success and failure alike, so the wizard always moves on.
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
            // The type is looked up in the repository by the template type's name; a null DValue
            // gives a null value, which ObjectCopier skips.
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
            // The parent is searched only among the checked objects; the id check stops an object
            // listed as its own parent from recursing forever.
            var parent = objects.FirstOrDefault(o => o.Id == obj.ParentId && o.Id != obj.Id);
            if (parent != null)
                CreateCopy(parent, objects, newIds, builders);

            var newId = Guid.NewGuid();
            // With template T, checked folder F under T and checked document D under F, reaching D
            // first creates F under the root through T's entry, then D under F's copy; if F is
            // unchecked, D goes under the root.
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
            // Only objects whose node is in this tree get their access copied, each as a
            // not-inherited record; each has a builder because every loaded object was created.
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
            // Depth-first, with each node listed before its children.
            return nodes == null
                ? new List<NodeViewModel>()
                : nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.Children))).ToList();
        }
    }
}
