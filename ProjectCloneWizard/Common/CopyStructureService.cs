/*
 * Copies an element with its loaded structure through an object modifier and keeps the element
 * chosen for copying between calls. CopyStructure reads the structure, creates the root copy, then
 * each descendant under its parent's copy, and commits everything with one Apply. The chosen
 * element is only stored and handed back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using ProjectCloneWizard.ObjectsTree;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// One instance serves the menu and the toolbar, so both see the element chosen to copy.
    /// </summary>
    [Export(typeof(ICopyStructureService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyStructureService : ICopyStructureService
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private IDataObject _elementToCopy;

        [ImportingConstructor]
        public CopyStructureService(IObjectsRepository repository, IObjectModifier modifier)
        {
            _repository = repository;
            _modifier = modifier;
        }

        public async Task<Guid> CopyStructure(IDataObject rootElement, IDataObject parent = null)
        {
            IEnumerable<IDataObject> structure;
            // The data service is disposed as soon as the structure is read, before anything is
            // created.
            using (var service = new DataObjectService(_repository, new ListViewChildrenFilter(_repository)))
                structure = await service.GetElementStructureAsync(rootElement);

            // Maps each source id to its copy's id; seeding the root lets the root's children find
            // their new parent.
            var newIds = new Dictionary<Guid, Guid> { { rootElement.Id, Guid.NewGuid() } };
            ObjectCopier.CreateCopy(_modifier, newIds[rootElement.Id], parent?.Id ?? rootElement.ParentId, rootElement.Type,
                rootElement.IsSecret, rootElement.Attributes);
            // The structure comes level by level, so a parent is always copied before its children.
            foreach (var obj in structure.Where(o => newIds.ContainsKey(o.ParentId)))
            {
                // Adding here is what lets later items pass the lazy Where: with root R, folder F
                // under R and document D under F, F passes because R is mapped, then D passes
                // because F was just added. An item whose parent is not mapped by then is skipped.
                newIds[obj.Id] = Guid.NewGuid();
                ObjectCopier.CreateCopy(_modifier, newIds[obj.Id], newIds[obj.ParentId], obj.Type, obj.IsSecret, obj.Attributes);
            }
            _modifier.Apply();
            return newIds[rootElement.Id];
        }

        public void SetElementToCopy(IDataObject selected)
        {
            _elementToCopy = selected;
        }

        public IDataObject GetElementToCopy()
        {
            return _elementToCopy;
        }
    }
}
