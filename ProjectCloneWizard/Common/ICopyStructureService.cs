using System;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Common
{
    /// <summary>
    /// Предоставляет функционал для создания копии структуры.
    /// </summary>
    public interface ICopyStructureService
    {
        /// <summary>
        /// Метод для создания новой структуры.
        /// </summary>
        /// <param name="rootElement">Корневой элемент создаваемой структуры.</param>
        /// <param name="parent">Родительский элемент корневого проекта.
        /// Может быть null, тогда элемент будет создан в выбранном целевом контейнере.</param>
        /// <returns>Id созданного корневого элемента.</returns>
        Task<Guid> CopyStructure(IDataObject rootElement, IDataObject parent = null);

        /// <summary>
        /// Устанавливает элемент для копирования.
        /// </summary>
        /// <param name="selected">Выбранный элемент в панели дерева.</param>
        void SetElementToCopy(IDataObject selected);

        /// <summary>
        /// Возвращает элемент, который установлен для копирования.
        /// </summary>
        IDataObject GetElementToCopy();
    }
}
