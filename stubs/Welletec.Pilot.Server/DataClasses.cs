// Stand-in for the document server's data classes (Welletec.Pilot.DataClasses): the objects, files,
// signature requests, types and people that the server hands to the XPS domain.
using System;
using System.Collections.Generic;
using System.IO;

namespace Welletec.Pilot.DataClasses
{
    public enum OrgUnitKind
    {
        Department,
        Position,
        Group
    }

    public static class SystemStates
    {
        public static readonly Guid NONE_STATE_ID = new Guid("0c1d2b45-7a43-4b8c-a01c-6f9bb1d0e001");
        public static readonly Guid TASK_REVOKED_STATE_ID = new Guid("0c1d2b45-7a43-4b8c-a01c-6f9bb1d0e002");
    }

    public static class NumeratorDescription
    {
        /// <summary>
        /// The value of a numerator attribute whose number is given later.
        /// </summary>
        public const string Deferred = "{Deferred}";
    }

    public class DValue
    {
        public object Value { get; set; }
        public Guid? GuidValue => Value as Guid?;
    }

    public interface INSignature
    {
        Guid Id { get; }
        Guid DatabaseId { get; }
        Guid ObjectId { get; }
        int PositionId { get; }
        string RequestedSigner { get; }
        string Role { get; }
        string Sign { get; }
        bool IsAdditional { get; }
    }

    public interface INFile
    {
        Guid Id { get; }
        string Name { get; }
        long Size { get; }
        IEnumerable<INSignature> Signatures { get; }
    }

    public interface INFilesSnapshot
    {
        DateTime Created { get; }
        IEnumerable<INFile> Files { get; }
    }

    public interface INObject
    {
        Guid Id { get; }
        int TypeId { get; }
        IDictionary<string, DValue> Attributes { get; }
        INFilesSnapshot ActualFileSnapshot { get; }
        IEnumerable<INFilesSnapshot> PreviousFileSnapshots { get; }
    }

    public interface INAttribute
    {
        string Name { get; }
        bool IsService { get; }
        string Configuration { get; }
    }

    public interface INType
    {
        int Id { get; }
        string Name { get; }
        IEnumerable<INAttribute> Attributes { get; }
    }

    public interface INPerson
    {
        int Id { get; }
        string DisplayName { get; }
        string Email { get; }
        IEnumerable<int> Positions { get; }
    }

    public interface INOrganisationUnit
    {
        int Id { get; }
        string Title { get; }
        OrgUnitKind Kind { get; }
    }

    public class DOrganisationUnit : INOrganisationUnit
    {
        /// <summary>
        /// Stands for an org unit that could not be resolved.
        /// </summary>
        public static readonly DOrganisationUnit Null = new DOrganisationUnit { Id = -1, Title = string.Empty };

        public int Id { get; set; }
        public string Title { get; set; }
        public OrgUnitKind Kind { get; set; }
    }

    public class DPerson : INPerson
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public IEnumerable<int> Positions { get; set; } = new List<int>();
    }

    public static class OrganisationUtils
    {
        public static string GetActualDisplayName(INPerson person)
        {
            return person == null || string.IsNullOrEmpty(person.DisplayName) ? "Vacant" : person.DisplayName;
        }

        public static string GetTitle(string personName, string orgUnitTitle)
        {
            if (string.IsNullOrEmpty(orgUnitTitle))
                return personName ?? string.Empty;
            if (string.IsNullOrEmpty(personName))
                return orgUnitTitle;
            return personName + " (" + orgUnitTitle + ")";
        }

        public static string GetTitle(INOrganisationUnit orgUnit, INPerson person)
        {
            return GetTitle(GetActualDisplayName(person), orgUnit.Title);
        }
    }

    /// <summary>
    /// A file to be added to an object: its name and content.
    /// </summary>
    public interface IDocumentInfo
    {
        string Name { get; }
        Stream OpenRead();
    }

    public class DocumentInfo : IDocumentInfo
    {
        private readonly byte[] _content;

        public DocumentInfo(string name, byte[] content)
        {
            Name = name;
            _content = content;
        }

        public string Name { get; }

        public Stream OpenRead() => new MemoryStream(_content, false);
    }

    /// <summary>
    /// The server's storage where the bodies of new files are put; the server host implements it.
    /// </summary>
    public interface IFileStorageProvider
    {
        INFile Put(IDocumentInfo document);
    }
}
