/*
 * Lets a user move one selected annotation of a document to another page and point in the XPS
 * viewer. The toolbar Build records the shown version and document. CanCutAnnotation relies on
 * these, so the toolbar Build must run before the menu Build. When the menu item is chosen, the
 * annotation is held and viewer left clicks are subscribed. The next click rewrites the
 * annotation's entry for the current version with the clicked page and point. The serialized list
 * is then saved back into the object's attribute and the subscription ends. Pencil annotations
 * also get their geometry shifted so that its bounds start at the click.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Menu;
using Welletec.Pilot.SDK.Toolbar;
using ChangeChildrenStateActivity;
using System.Windows.Media;
using System.Windows;
using System.Xml.Serialization;
using IDataObject = Welletec.Pilot.SDK.IDataObject;

namespace AnnotationPageChanger
{
    /// <summary>
    /// Export metadata for Pilot-ICE
    /// </summary>
    [Export(typeof(IMenu<DocumentAnnotationsListContext>))]
    [Export(typeof(IToolbar<XpsRenderContext>))]
    public class AnnotationPageChanger : IMenu<DocumentAnnotationsListContext>, IToolbar<XpsRenderContext>, IMouseLeftClickListener
    {
        private const string TEXT_NOTE_NAME = "TextNote";
        private const string TEXT_STICKY_NOTE_NAME = "TextStickyNote";
        private const string RED_PENCIL_NAME = "RedPencil";
        private const string CHANGE_ANNOTATION_PAGE_NAME = "changeAnnotationPage";
        private const string ANNOTATION_ATTRIBUTE_NAME = "annotation";
        /// <summary>
        /// Changes are started with Edit and committed with Apply in SaveAnnotation.
        /// </summary>
        private IObjectModifier _modifier;
        private readonly IXpsViewer _viewer;
        private readonly IObjectsRepository _repository;
        private readonly IPerson _person;
        /// <summary>
        /// Snapshot creation time of the shown XPS version. It is the key for picking entries,
        /// stamping the moved entry and building the per-version attribute name.
        /// </summary>
        private DateTime _currentVersion;
        private IDataObject _document;
        /// <summary>
        /// Set between the menu click and the next page click. While it is null, clicks in the
        /// viewer are ignored.
        /// </summary>
        private IDataObject _annotationToCut;

        [ImportingConstructor]
        public AnnotationPageChanger(IObjectModifier modifier, IXpsViewer viewer, IObjectsRepository repository)
        {
            _modifier = modifier;
            _viewer = viewer;
            _repository = repository;
            // Fetched once; its id and org units drive the access checks in CanCutAnnotation.
            _person = _repository.GetCurrentPerson();
        }
                
        // Выбор замечания для переноса
        public void Build(IMenuBuilder builder, DocumentAnnotationsListContext context)
        {
            if (CanCutAnnotation(context))
            {
                // Passing builder.Count as the index appends the item after the existing ones.
                builder.AddItem(CHANGE_ANNOTATION_PAGE_NAME, builder.Count).WithHeader("Перенести замечание на другую страницу");
            }
        }

        // Событие, постановка замечания в очередь переноса, просим указать место для вставки на страницу
        public void OnMenuItemClick(string name, DocumentAnnotationsListContext context)
        {
            if (name == CHANGE_ANNOTATION_PAGE_NAME)
            {
                // Build offers this item only when exactly one annotation is selected, so First
                // takes that one.
                _annotationToCut = context.SelectedAnnotations.First();
                // From here on, the next left click in the viewer reaches OnLeftMouseButtonClick.
                _viewer.SubscribeLeftMouseClick(this);
            }
        }
        
        // Перенос замечания при клике, пересчет параметров объекта
        public void OnLeftMouseButtonClick(XpsRenderClickPointContext pointContext)
        {
            if (_annotationToCut == null)
                return;
            // Takes the newest entry not later than the shown version; it is changed and written
            // back under the current version.
            var annotation = GetActualAnnotationForCurrentVersion(_annotationToCut);
            // Only pencil geometry is moved; other kinds change only their page and anchor point.
            if (annotation.Kind == RED_PENCIL_NAME)
                TransformGeometry(annotation, pointContext.ClickPoint);
            annotation.PageNumber = pointContext.PageNumber;
            annotation.PositionX = pointContext.ClickPoint.X;
            annotation.PositionY = pointContext.ClickPoint.Y;
            // With the current version stamped, SaveAnnotation replaces that version's entry or
            // appends a new one. For example, with entries for v1 and v2 and current v3, the v2
            // entry is copied, moved, stamped v3 and appended, while v1 and v2 stay as stored.
            annotation.Version = _currentVersion;
            SaveAnnotation(_annotationToCut, annotation);
            // Clearing the field and unsubscribing ends the move; later clicks do nothing until
            // the menu item is chosen again.
            _annotationToCut = null;
            _viewer.UnsubscribeLeftMouseClick(this);
        }

        // Событие при загрузке документа, сохранение нужных данных для проверки при добавлении меню 
        public void Build(IToolbarBuilder builder, XpsRenderContext context)
        {
            // Kept for CanCutAnnotation and for the version matching done when reading and saving
            // entries.
            _currentVersion = context.SelectedVersion;
            _document = context.DataObject;
        }

        // Проверки на добавление в очередь на перенос
        private bool CanCutAnnotation(DocumentAnnotationsListContext context)
        {
            // Только 1 объект может быть выбран
            if (context.SelectedAnnotations.Count() != 1)
                return false;
            // The count check above guarantees there is exactly one.
            var annotation = context.SelectedAnnotations.First();
            // В правах на объект есть возможность редактирования
            var access = _repository.GetCurrentAccess(annotation.Id, _person.Id);
            if (!access.HasFlag(AccessLevel.Edit))
                return false;
            // Должность пользователя входит в список должностей, которым разрешено редактировать атрибут замечания
            var permissionInfo = new AttributePermissionInfo(annotation.Type.Attributes.First(x => x.Name == ANNOTATION_ATTRIBUTE_NAME));
            var orgUnits = permissionInfo
                .ExtractAllOrgUnits(annotation);

            // The user must hold at least one org unit allowed to edit the attribute.
            if (!orgUnits.Intersect(_person.AllOrgUnits()).Any())
                return false;
            // Замечание находится на последней актуальной версии XPS
            if (_currentVersion != _document.ActualFileSnapshot.Created)
                return false;
            // Read here only for the Kind check below.
            var annotationItem = GetActualAnnotationForCurrentVersion(annotation);
            // Замечание является актуальным для текущей версии(не добвлен КП)
            if (!IsAnnotationActualForCurrentVersion(annotation))
                return false;
            // Замечание не является стикером
            if (annotationItem.Kind == TEXT_STICKY_NOTE_NAME)
                return false;
            // Every check passed, so the move item may be shown.
            return true;
        }

        // Проверка атрибута, содердащего XPS-замечания, и получение замечания с ближайшей снизу версией для текущей версии XPS
        private XpsAnnotation GetActualAnnotationForCurrentVersion(IDataObject obj)
        {
            // The attribute holds an XML list of XpsAnnotation entries, one per version.
            using (var reader = new StringReader(obj.Attributes[ANNOTATION_ATTRIBUTE_NAME] as string))
            {
                var annotationContainers = AnnotationSerializers.AnnotationSerializer.Deserialize(reader) as List<XpsAnnotation>;
                // Sorting newest first and taking the first entry not after the current version
                // gives the closest earlier or equal entry. For example, entries 1, 3 and 5 with
                // current 4 give 3; the result is null when none qualify.
                return annotationContainers?
                    .OrderByDescending(c => c.Version)
                    .FirstOrDefault(c => c.Version <= _currentVersion);
            }
        }

        private bool IsAnnotationActualForCurrentVersion(IDataObject obj)
        {
            // An attribute named "annotation" followed by the decimal tick count of the current
            // version marks the annotation as actual. For example, ticks 12345 give
            // "annotation12345".
            return obj.Attributes.Any(x => x.Key == ANNOTATION_ATTRIBUTE_NAME + _currentVersion.Ticks.ToString());
        }

        // Обработка и запись замечания
        private void SaveAnnotation(IDataObject obj, XpsAnnotation annotation)
        {
            // Вычитываем список замечаний из атрибута
            using (var reader = new StringReader(obj.Attributes[ANNOTATION_ATTRIBUTE_NAME] as string))
            {
                var annotationContainers = AnnotationSerializers.AnnotationSerializer.Deserialize(reader) as List<XpsAnnotation>;
                // Ищем среди замечаний совпадение по версии, если есть - заменяем, если нет - добавляем в список
                int annotationIndex = annotationContainers.FindIndex(c => c.Version == _currentVersion);
                // FindIndex gives -1 when no entry has exactly the current version.
                if (annotationIndex != -1)
                {
                    // Replacing in place avoids a second entry for the same version.
                    annotationContainers[annotationIndex] = annotation;
                }
                else
                {
                    annotationContainers.Add(annotation);
                }
                // Записываем список замечаний в атрибут, сохраняем изменения
                _modifier
                    .Edit(obj)
                    .SetAttribute(ANNOTATION_ATTRIBUTE_NAME, AnnotationSerializers.SerializeToString(annotationContainers));
                // Apply follows Edit to commit the rewritten attribute.
                _modifier.Apply();
            }
        }


        // Метод для трансформации геометрии карандаша, исходя из новой точки на странице
        private void TransformGeometry(XpsAnnotation container, Point point)
        {
            // For pencil annotations, Data holds PencilData as XML.
            using (var reader = new StringReader(container.Data))
            {
                var pencilData = PencilDataSerializer.Serializer.Deserialize(reader) as PencilData;
                // Cloned so that a Transform can be assigned to the parsed geometry.
                Geometry geometry = Geometry.Parse(pencilData.Geometry).CloneCurrentValue();
                // Moves the top-left of the bounds onto the click. For example, bounds at (100,50)
                // and a click at (300,400) give an offset of (200,350).
                geometry.Transform = new TranslateTransform(
                    point.X - geometry.Bounds.X,
                    point.Y - geometry.Bounds.Y
                );
                // The flattened path carries the translated coordinates, with curves turned into
                // line segments. The invariant culture keeps a dot as the decimal separator.
                pencilData.Geometry = geometry.GetFlattenedPathGeometry().ToString(CultureInfo.InvariantCulture);
                container.Data = PencilDataSerializer.SerializeToString(pencilData);
            }
        }

        /// <summary>
        /// The toolbar adds no items, so there is nothing to handle.
        /// </summary>
        public void OnToolbarItemClick(string name, XpsRenderContext context) { }
    }

    /// <summary>
    /// Shape of a pencil annotation's Data. Only Geometry is changed here; the other fields pass
    /// through the XML round trip as read.
    /// </summary>
    [Serializable]
    public class PencilData
    {
        public string Geometry { get; set; }
        public string Color { get; set; }
        public bool IsStraightLine { get; set; }
        public bool IsTextNoteVisible { get; set; }
    }
}
