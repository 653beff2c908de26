using System.Windows.Annotations;
using System.Xml.Serialization;

namespace Pilot.Xps.Domain.Annotations
{
    /// <summary>
    /// Аннотации и сообщения
    /// </summary>
    public static class AnnotationSerializers
    {
        /// <summary>
        /// Сохранение аннотаций
        /// </summary>
        public static readonly XmlSerializer AnnotationSerializer = XmlSerializer.FromTypes(new[] { typeof(Annotation) })[0];

        /// <summary>
        /// Сериализатор сообщения
        /// </summary>
        public static readonly XmlSerializer MessageSerializer = XmlSerializer.FromTypes(new[] { typeof(DAnnotationMessage) })[0];
    }
}
