using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ObjectsTree
{
    /// <summary>
    /// Splits an object's children between the list view (elements) and the file storage (files
    /// and their folders): a child whose type holds files and is not an ECM document is a storage
    /// item.
    /// </summary>
    public static class DataObjectChildrenExtensions
    {
        public static IEnumerable<Guid> GetChildrenForListView(this IDataObject dataObject, IObjectsRepository repository)
        {
            return dataObject.Children.Where(id => !IsStorageItem(dataObject, id, repository));
        }

        public static IEnumerable<Guid> GetChildrenForPilotStorage(this IDataObject dataObject, IObjectsRepository repository)
        {
            return dataObject.Children.Where(id => IsStorageItem(dataObject, id, repository));
        }

        private static bool IsStorageItem(IDataObject parent, Guid childId, IObjectsRepository repository)
        {
            if (!parent.TypesByChildren.TryGetValue(childId, out var typeId))
                return false;
            var type = repository.GetType(typeId);
            return type != null && type.HasFiles && !type.IsEcmDocument;
        }
    }
}
