/*
 * Filter implementations that steer what a DataObjectService loads. They differ in where child ids
 * come from (the list-view extension, the storage extension, or the object's raw Children) and in
 * which objects they keep. Every one of them drops objects whose State is not Alive. The two
 * list-view filters also drop the type looked up by a fixed name, and the folder variant keeps
 * only objects whose type allows child types.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ObjectsTree
{
	/// <summary>
	/// Decides which children get loaded and which objects are shown in a tree.
	/// ChildrenFilter picks which child ids to request for an object. Filter decides whether a
	/// received object is kept, and runs before its children are looked up.
	/// </summary>
	public interface IChildrenFilter
	{
		/// <returns>Возвращает идентификаторы объектов, чьи дочерние объекты необходимо загрузить.</returns>
		IEnumerable<Guid> ChildrenFilter(IDataObject dataObject);

		/// <returns>Возвращает true в случае, когда объект должен отображаться пользователю.</returns>
		bool Filter(IDataObject obj);
	}

    internal class ListViewChildrenFilter : IChildrenFilter
    {
        private readonly IObjectsRepository _repository;
        private readonly int _shortcutTypeId;

        public ListViewChildrenFilter(IObjectsRepository repository)
        {
            _repository = repository;
            // Looked up once at construction, so this instance does not pick up a type added to
            // the repository later.
            _shortcutTypeId = GetShortcutTypeId();
        }

        public IEnumerable<Guid> ChildrenFilter(IDataObject dataObject)
        {
            return dataObject.GetChildrenForListView(_repository);
        }

        public bool Filter(IDataObject obj)
        {
            return obj.State == DataState.Alive && obj.Type.Id != _shortcutTypeId;
        }

        private int GetShortcutTypeId()
        {
            var type = _repository.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            // Without that type the id is -1, and Filter then excludes only objects whose type id
            // is -1.
            return type?.Id ?? -1;
        }
    }

    internal class ListViewFolderChildrenFilter : IChildrenFilter
    {
        private readonly IObjectsRepository _repository;
        private readonly int _shortcutTypeId;

        public ListViewFolderChildrenFilter(IObjectsRepository repository)
        {
            _repository = repository;
            _shortcutTypeId = GetShortcutTypeId();
        }

        public IEnumerable<Guid> ChildrenFilter(IDataObject dataObject)
        {
            return dataObject.GetChildrenForListView(_repository);
        }

        public bool Filter(IDataObject obj)
        {
            return obj.State == DataState.Alive &&
                   obj.Type.Children.Count > 0 &&
                   obj.Type.Id != _shortcutTypeId;
        }

        private int GetShortcutTypeId()
        {
            var type = _repository.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            return type?.Id ?? -1;
        }
    }

    internal class StorageChildrenFilter : IChildrenFilter
    {
        private readonly IObjectsRepository _repository;

        public StorageChildrenFilter(IObjectsRepository repository)
        {
            _repository = repository;
        }

        public IEnumerable<Guid> ChildrenFilter(IDataObject dataObject)
        {
            return dataObject.GetChildrenForPilotStorage(_repository);
        }

        public bool Filter(IDataObject obj)
        {
            return obj.State == DataState.Alive;
        }
    }

    internal class AllChildrenFilter : IChildrenFilter
    {
        public IEnumerable<Guid> ChildrenFilter(IDataObject dataObject)
        {
            // Returns the object's Children directly, with no list-view or storage selection.
            return dataObject.Children;
        }

        public bool Filter(IDataObject obj)
        {
            return obj.State == DataState.Alive;
        }
    }
}
