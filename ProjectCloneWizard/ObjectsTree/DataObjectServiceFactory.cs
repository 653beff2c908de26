/*
 * Two factories that each build a new DataObjectService over the same repository, differing only
 * in the children filter: list-view rules or storage rules. Every GetService call returns a fresh
 * service with its own empty cache, and the caller must dispose it.
 */
using Welletec.Pilot.SDK;
using ProjectCloneWizard.Data;

namespace ProjectCloneWizard.ObjectsTree
{
    internal class ListViewDataObjectServiceFactory : IDataObjectServiceFactory
    {
        private readonly IObjectsRepository _repository;

        public ListViewDataObjectServiceFactory(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public IDataObjectService GetService()
        {
            return new DataObjectService(_repository, new ListViewChildrenFilter(_repository));
        }
    }

    internal class StorageDataObjectServiceFactory : IDataObjectServiceFactory
    {
        private readonly IObjectsRepository _repository;

        public StorageDataObjectServiceFactory(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public IDataObjectService GetService()
        {
            return new DataObjectService(_repository, new StorageChildrenFilter(_repository));
        }
    }
}
