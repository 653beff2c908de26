/*
 * Describes a disposable source of data objects. It offers a DynamicData cache keyed by Guid,
 * structure loading either through a callback or as an awaited list, and type lookup by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using DynamicData;

namespace ProjectCloneWizard.Data
{
    public interface IDataObjectService: IDisposable
    {
        IObservableCache<IDataObject, Guid> DataObjects { get; }
        void GetElementStructureAsync(Guid id, Action nothingLoaded, bool isAddParent = false);
        Task<IEnumerable<IDataObject>> GetElementStructureAsync(IDataObject parent);
        IType GetType(int typeId);
    }
}
