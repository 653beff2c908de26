/*
 * Holds a live, Id-keyed cache of data objects that a tree view builds itself from. The cache is
 * filled by repository subscriptions whose results pass an IChildrenFilter. The void
 * GetElementStructureAsync subscribes to one object, asks the filter for its child ids and hands
 * them to Load, which keeps adding and updating those children in the cache; the optional parent
 * flag also adds the object itself. The Task-returning overload instead walks a whole subtree once
 * and does not touch the cache. Every subscription and the cache go into one CompositeDisposable,
 * so Dispose stops them all together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Extensions;
using DynamicData;
using ProjectCloneWizard.Data;
using DataObject = ProjectCloneWizard.Data.DataObject;

namespace ProjectCloneWizard.ObjectsTree
{
    public class DataObjectService : IDataObjectService
    {
        private readonly IObjectsRepository _repository;
        private readonly IChildrenFilter _childrenFilter;
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        /// <summary>
        /// Keyed by IDataObject.Id, so a repeated push of the same object replaces its earlier
        /// entry instead of adding a second one.
        /// </summary>
        private readonly SourceCache<IDataObject, Guid> _dataObjects = new SourceCache<IDataObject, Guid>(x => x.Id);

        public IObservableCache<IDataObject, Guid> DataObjects => _dataObjects.AsObservableCache();

        public DataObjectService(IObjectsRepository repository, IChildrenFilter childrenFilter)
        {
            _repository = repository;
            _childrenFilter = childrenFilter;
            // The cache is disposed along with the subscriptions, so disposing the service also
            // tears down what feeds DataObjects.
            _cleanUp.Add(_dataObjects);
        }

        public void GetElementStructureAsync(Guid id, Action nothingLoaded, bool isAddParent = false)
        {
            // Every call adds a subscription that lives until Dispose, and repeated calls on the
            // same id all stay active. Each update's children subscription replaces the one before.
            var childrenSubscription = new SerialDisposable();
            _cleanUp.Add(childrenSubscription);
            // SubscribeOnDispatcher queues the subscription onto the calling thread's dispatcher
            // at Background priority. If the object itself fails Filter, the callback never runs,
            // so neither nothingLoaded nor the child load happens.
            var subscribe = _repository.SubscribeObjects(new[] { id })
                                       .Where(x => _childrenFilter.Filter(x))
                                       .SubscribeOnDispatcher(DispatcherPriority.Background)
                                       .Subscribe(o =>
                                       {
                                           var children = _childrenFilter.ChildrenFilter(o).ToList();
                                           // nothingLoaded runs on each update that yields no
                                           // child ids. It runs before the parent step, so an
                                           // object without children is never added, even when
                                           // isAddParent is true.
                                           if (children.Count == 0)
                                           {
                                               nothingLoaded();
                                               return;
                                           }

                                           if (isAddParent)
                                           {
                                               _dataObjects.AddOrUpdate(o);
                                           }

                                           // Assigning a new subscription disposes the previous
                                           // one, so only the latest child id list is watched.
                                           // Objects already added for older lists stay in the
                                           // cache.
                                           childrenSubscription.Disposable = Load(children);
                                       });

            _cleanUp.Add(subscribe);
        }

        /// <summary>
        /// Adds each requested child that passes the filter, and keeps updating it until the
        /// returned subscription is disposed.
        /// </summary>
        private IDisposable Load(IEnumerable<Guid> ids)
        {
            return _repository.SubscribeObjects(ids)
                                       .Where(x => _childrenFilter.Filter(x))
                                       .SubscribeOnDispatcher(DispatcherPriority.Background)
                                       .Subscribe(o =>
                                       {
                                           _dataObjects.AddOrUpdate(o);
                                       });
        }

        /// <summary>
        /// The whole subtree under parent, level by level, through the same children filter.
        /// </summary>
        public async Task<IEnumerable<IDataObject>> GetElementStructureAsync(IDataObject parent)
        {
            var result = new List<IDataObject>();
            var ids = _childrenFilter.ChildrenFilter(parent).ToList();
            // Example: parent lists A and B; A passes Filter and lists C, and B fails. Round one
            // returns A and asks for C, and round two returns C. B's children are never requested,
            // and the loop ends when a round yields no ids.
            while (ids.Count > 0)
            {
                // CancellationToken.None means a walk that has started cannot be cancelled from
                // here.
                var objects = (await _repository.GetObjectsAsync(ids, CancellationToken.None))
                    .Where(x => _childrenFilter.Filter(x)).ToList();
                result.AddRange(objects);
                ids = objects.SelectMany(x => _childrenFilter.ChildrenFilter(x)).ToList();
            }
            return result;
        }

        public IType GetType(int typeId)
        {
            return _repository.GetType(typeId);
        }

        public void Dispose()
        {
            // Disposes the cache and every subscription added by any call, including each
            // SerialDisposable and the child subscription it currently holds.
            _cleanUp.Dispose();
        }
    }
}
