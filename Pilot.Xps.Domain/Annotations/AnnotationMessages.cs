/*
 * Models the text messages attached to annotations and how they are saved as XML.
 * DAnnotationMessage carries author, text, time, three ids and an optional AnnotationStatus, with
 * value equality over every one of these and a hash code built from the same values.
 * AnnotationMessages wraps a list of messages and round-trips the whole list through
 * XmlSerializer, writing to and reading from a stream the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Pilot.Xps.Domain.Annotations
{
    [Serializable]
    public class DAnnotationMessage
    {
        public DAnnotationMessage()
        {
        }

        /// <summary>
        /// Copies field by field; Status is a reference type, so the copy and the source share one
        /// AnnotationStatus instance, and changing its name or icon affects both.
        /// </summary>
        public DAnnotationMessage(DAnnotationMessage annotationMessage)
        {
            Author = annotationMessage.Author;
            Text = annotationMessage.Text;
            DateTime = annotationMessage.DateTime;
            Id = annotationMessage.Id;
            Status = annotationMessage.Status;
            AnnotationId = annotationMessage.AnnotationId;
            AuthorUserId = annotationMessage.AuthorUserId;
        }

        protected bool Equals(DAnnotationMessage other)
        {
            // Status is compared by reference when either side is null, so null equals only null;
            // otherwise two distinct AnnotationStatus objects count as equal when both StatusName
            // and IconString match, since AnnotationStatus has no value equality of its own.
            return (other.Status == null || Status == null ? 
                          other.Status == Status : 
                          string.Equals(Status.StatusName, other.Status.StatusName) &&
                          string.Equals(Status.IconString, other.Status.IconString)) && 
                string.Equals(Author, other.Author) && 
                string.Equals(Text, other.Text) && 
                DateTime.Equals(other.DateTime) && 
                Id.Equals(other.Id) && 
                AnnotationId.Equals(other.AnnotationId) && 
                AuthorUserId.Equals(other.AuthorUserId);
        }

        /// <summary>
        /// Mixes the same values that Equals compares, multiplying by 397 before each XOR so that
        /// field order matters; a null Status and a Status with null names both add 0, which keeps
        /// equal messages at equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Author != null ? Author.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DateTime.GetHashCode();
                hashCode = (hashCode * 397) ^ Id.GetHashCode();
                hashCode = (hashCode * 397) ^ AnnotationId.GetHashCode();
                hashCode = (hashCode * 397) ^ AuthorUserId.GetHashCode();
                hashCode = (hashCode * 397) ^ (Status == null || Status.StatusName == null ? 0 : Status.StatusName.GetHashCode());
                hashCode = (hashCode * 397) ^ (Status == null || Status.IconString == null ? 0 : Status.IconString.GetHashCode());
                return hashCode;
            }
        }

        public string Author { get; set; }

        public string Text { get; set; }

        public DateTime DateTime { get; set; }

        public Guid Id { get; set; }

        public Guid AnnotationId { get; set; }

        public Guid AuthorUserId { get; set; }

        public AnnotationStatus Status { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires an exact runtime type match, so a subclass instance never equals a base
            // DAnnotationMessage, even with identical values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DAnnotationMessage)obj);
        }
    }

    public class AnnotationMessages
    {
        public List<DAnnotationMessage> Messages = new List<DAnnotationMessage>();

        /// <summary>
        /// Disposing the StreamWriter also closes outStream, so the caller cannot use that stream
        /// after this returns.
        /// </summary>
        public void Serialize(Stream outStream)
        {
            using (var sw = new StreamWriter(outStream))
            {
                var xs = new XmlSerializer(typeof(AnnotationMessages));
                xs.Serialize(sw, this);
                sw.Flush();
            }
        }

        public static AnnotationMessages Deserialize(Stream stream)
        {
            var xs = new XmlSerializer(typeof(AnnotationMessages));
            return xs.Deserialize(stream) as AnnotationMessages;
        }
    }

    public class AnnotationStatus
    {
        public AnnotationStatus()
        {
        }

        public AnnotationStatus(string statusName, string iconString)
        {
            StatusName = statusName;
            IconString = iconString;
        }

        public string StatusName { get; set; }

        public string IconString { get; set; }
    }
}
