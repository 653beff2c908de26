using System;
using System.Collections.Generic;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ObjectsTree
{
    /// <summary>
    /// Decides which children get loaded and which objects are shown in a tree.
    /// </summary>
    public interface IChildrenFilter
    {
        /// <returns>Возвращает идентификаторы объектов, чьи дочерние объекты необходимо загрузить.</returns>
        IEnumerable<Guid> ChildrenFilter(IDataObject dataObject);

        /// <returns>Возвращает true в случае, когда объект должен отображаться пользователю.</returns>
        bool Filter(IDataObject obj);
    }
}
