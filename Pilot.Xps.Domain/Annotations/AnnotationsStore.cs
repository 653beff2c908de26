using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;

namespace Pilot.Xps.Domain.Annotations
{
    /// <summary>
    /// Wraps an XmlStreamStore over the package's annotations part. Dispose flushes, so additions
    /// and deletions are written back to the part.
    /// </summary>
    class AnnotationsStore : IDisposable
    {
        private readonly XmlStreamStore _instance;

        /// <summary>
        /// Создает AnnotationsStore по заданному документу
        /// </summary>
        /// <param name="package">открытый для чтения и записи документ для чтения/создания аннотаций</param>
        public AnnotationsStore(Package package)
        {
            _instance = GetStreamStoreAnnotations(package);
        }

        /// <summary>
        /// Добавляет аннотацию в хранилище
        /// </summary>
        /// <param name="annotation">аннотация</param>
        public void AddAnnotation(Annotation annotation)
        {
            _instance.AddAnnotation(annotation);
        }

        /// <summary>
        /// Удаляет выбранную аннотацию из хранилища аннотаций
        /// </summary>
        /// <param name="annotation"></param>
        public void DeleteAnnotation(Annotation annotation)
        {
            // The store deletes by id, so any annotation object carrying the right Id will do.
            _instance.DeleteAnnotation(annotation.Id);
        }

        /// <summary>
        /// Удаляет все аннотации из хранилища аннотаций
        /// </summary>
        public void DeleteAnnotations()
        {
            foreach (Annotation annotation in GetAnnotations())
            {
                DeleteAnnotation(annotation);
            }
        }

        /// <summary>
        /// Возвращает выбранную из хранилища аннотацию
        /// </summary>
        /// <param name="annotation">требуемая аннотация</param>
        /// <returns>Аннотация</returns>
        public Annotation GetAnnotation(Annotation annotation)
        {
            Guid annotationId = annotation.Id;
            return GetAnnotation(annotationId);
        }

        /// <summary>
        /// Возвращает выбранную из хранилища аннотацию
        /// </summary>
        /// <param name="annotationId">требуемая аннотация</param>
        /// <returns>Аннотация</returns>
        public Annotation GetAnnotation(Guid annotationId)
        {
            return _instance.GetAnnotation(annotationId);
        }

        /// <summary>
        /// Возвращает все аннотации из хранилища аннотаций
        /// </summary>
        /// <returns>Список аннотаций</returns>
        public IEnumerable<Annotation> GetAnnotations()
        {
            return _instance.GetAnnotations();
        }

        /// <summary>
        /// Получает XmlStreamStore
        /// </summary>
        /// <param name="package">Пакет для которого создается Store</param>
        /// <returns></returns>
        public static XmlStreamStore GetStreamStoreAnnotations(Package package)
        {
            // The part stream stays open for the lifetime of the store, so the package must remain
            // open and writable until Dispose.
            PackagePart annotationPart = GetAnnotationPart(package);
            var annotationStream = annotationPart.GetStream();

            return new XmlStreamStore(annotationStream);
        }

        private static PackagePart GetAnnotationPart(Package xpsPackage)
        {
            // If the package has no fixed document sequence part, the Uri is null and GetPart
            // throws.
            PackagePart docSeqPart = xpsPackage.GetPart(GetFixedDocumentSequenceUri(xpsPackage));

            // Пытаемся найти в xps файле связь с аннотациями
            PackageRelationship annotationRel = null;
            // When several annotation relationships exist, the last one enumerated is used.
            foreach (PackageRelationship packageRelationship in docSeqPart.GetRelationshipsByType(AnnotationConstants.ANNOT_RELS_TYPE))
            {
                annotationRel = packageRelationship;
            }

            // Если не нашли - создаем связь и привязанный  файл аннотаций
            if (annotationRel == null)
            {
                // Удаляем файл, если он уже существует.
                xpsPackage.DeletePart(new Uri(AnnotationConstants.ANNOTATION_FILE, UriKind.Relative));
                // A new part is created and then linked from the sequence part, so that later
                // opens find it by relationship type.
                PackagePart annotationPart = xpsPackage.CreatePart(PackUriHelper.CreatePartUri(new Uri(AnnotationConstants.ANNOTATION_FILE, UriKind.Relative)), AnnotationConstants.ANNOT_CONTENT_TYPE);
                docSeqPart.CreateRelationship(annotationPart.Uri, TargetMode.Internal, AnnotationConstants.ANNOT_RELS_TYPE);

                return annotationPart;
            }

            return xpsPackage.GetPart(annotationRel.TargetUri);
        }

        /// <summary>
        /// Returns the first part with the sequence content type, or null if there is none.
        /// </summary>
        private static Uri GetFixedDocumentSequenceUri(Package package)
        {
            foreach (PackagePart part in package.GetParts())
            {
                if (part.ContentType == AnnotationConstants.FIXED_DOCUMENT_SEQUENCE_CONTENT_TYPE)
                    return part.Uri;
            }
            return null;
        }

        public void Dispose()
        {
            // Flush comes before Dispose so that pending changes reach the part stream.
            _instance.Flush();
            _instance.Dispose();
        }
    }
}
