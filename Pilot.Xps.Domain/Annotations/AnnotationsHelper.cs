/*
 * Reads an annotation's last-modified time from its metadata cargo and, through reflection, writes
 * it into the annotation's private modification field. It falls back to the creation time when the
 * stored value can't be parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Annotations;

namespace Pilot.Xps.Domain.Annotations
{
    static class AnnotationsHelper
    {
        public const string XMLNS = "http://schemas.microsoft.com/windows/annotations/2003/11/base";
        static readonly FieldInfo ModifiedField = typeof(Annotation).GetField("_modified", BindingFlags.NonPublic | BindingFlags.Instance);

        public static DateTime GetModifyDateFromAnnotation(Annotation annotation)
        {
            // Single throws unless there is exactly one cargo named "Meta Data" and exactly one
            // matching MetaData element in it, so annotations without that metadata fail here
            // instead of falling back.
            var metaData = annotation.Cargos.Single(c => c.Name.Equals("Meta Data"));
            var metaDataElement = metaData.Contents.Single(c => c.Name.Equals("anb:MetaData") && c.NamespaceURI.Equals(XMLNS));
            var lastModified = metaDataElement.GetAttribute("LastModified", XMLNS);

            DateTime result;
            return DateTime.TryParse(lastModified, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : annotation.CreationTime;
        }

        /// <summary>
        /// Внимание: Используются Reflection(_modified) для корректного отображения даты
        /// изменения аннотации, т.к. microsoft некорректно вычисляет при сериализации.
        /// </summary>
        /// <param name="annotation">Аннотация</param>
        public static void ChangeMicrosoftModificationTime(this Annotation annotation)
        {
            // The field lookup yields null when the type has no such private field, and then the
            // null-conditional call leaves the annotation unchanged.
            ModifiedField?.SetValue(annotation, GetModifyDateFromAnnotation(annotation));
        }
    }
}
