// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK): the objects, types, people and
// repositories that the client hands to a plug-in. The client implements these interfaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.SDK
{
    [Flags]
    public enum AccessLevel
    {
        None = 0,
        Create = 1,
        Edit = 2,
        View = 4,
        Freeze = 8,
        Agreement = 16,
        Share = 32,
        ViewCreate = View | Create,
        ViewEdit = View | Create | Edit,
        Full = ViewEdit | Freeze | Agreement | Share
    }

    public enum AttributeType
    {
        Integer,
        Double,
        DateTime,
        String,
        Decimal,
        Numerator,
        OrgUnit,
        UserState,
        Array
    }

    public enum DataState
    {
        Alive,
        InRecycleBin,
        DeletedPermanently
    }

    public enum AccessType
    {
        Allow,
        Deny
    }

    public enum AccessInheritance
    {
        NotInherited,
        InheritUntilSecret,
        InheritWholeSubtree
    }

    public static class SystemObjectIds
    {
        public static readonly Guid RootObjectId = new Guid("00000001-0001-0001-0001-000000000001");
    }

    public interface IAccess
    {
        AccessLevel AccessLevel { get; }
        DateTime ValidThrough { get; }
        AccessType Type { get; }
        int[] TypeIds { get; }
    }

    public interface IAccessRecord
    {
        int OrgUnitId { get; }
        IAccess Access { get; }
    }

    public interface IOrganisationUnit
    {
        int Id { get; }
        string Title { get; }
    }

    public interface IAttribute
    {
        string Name { get; }
        AttributeType Type { get; }
        bool ShowInObjectsExplorer { get; }
        string Configuration { get; }
        IEnumerable<string> EditableForPositionsSource();
    }

    public interface IType
    {
        int Id { get; }
        string Name { get; }
        string Title { get; }
        int Sort { get; }
        bool IsProject { get; }
        bool IsMountable { get; }
        bool HasFiles { get; }
        bool IsEcmDocument { get; }
        byte[] SvgIcon { get; }
        ReadOnlyCollection<int> Children { get; }
        ReadOnlyCollection<IAttribute> Attributes { get; }
    }

    public interface IFile
    {
        Guid Id { get; }
        string Name { get; }
        long Size { get; }
        DateTime Created { get; }
        DateTime Accessed { get; }
        DateTime Modified { get; }
    }

    public interface IFilesSnapshot
    {
        DateTime Created { get; }
        ReadOnlyCollection<IFile> Files { get; }
    }

    public interface IPosition
    {
        int Position { get; }
        int Order { get; }
    }

    public interface IPerson
    {
        int Id { get; }
        string DisplayName { get; }
        ReadOnlyCollection<IPosition> Positions { get; }
    }

    public static class PersonExtensions
    {
        /// <summary>
        /// The org units (positions) the person occupies.
        /// </summary>
        public static IEnumerable<int> AllOrgUnits(this IPerson person)
        {
            return person.Positions.Select(x => x.Position);
        }
    }

    public interface IDataObject
    {
        Guid Id { get; }
        Guid ParentId { get; }
        IType Type { get; }
        DataState State { get; }
        bool IsSecret { get; }
        IDictionary<string, object> Attributes { get; }
        IFilesSnapshot ActualFileSnapshot { get; }
        ReadOnlyCollection<IFile> Files { get; }
        ReadOnlyCollection<Guid> Children { get; }
        /// <summary>
        /// The type id of each child.
        /// </summary>
        IDictionary<Guid, int> TypesByChildren { get; }
        ReadOnlyCollection<IAccessRecord> Access2 { get; }
    }

    public interface IObjectsRepository
    {
        IPerson GetCurrentPerson();
        IPerson GetPerson(int id);
        IEnumerable<IPerson> GetPeople();
        AccessLevel GetCurrentAccess(Guid objectId, int personId);
        IType GetType(int id);
        IType GetType(string name);
        IEnumerable<IType> GetTypes();
        /// <summary>
        /// Sends each object when it is loaded and again on every change.
        /// </summary>
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);
    }

    public interface IFileProvider
    {
        Stream OpenRead(IFile file);
    }

    public interface IObjectModifier
    {
        IObjectBuilder Edit(IDataObject obj);
        IObjectBuilder CreateById(Guid id, Guid parentId, IType type);
        void Apply();
    }

    public interface IObjectBuilder
    {
        IDataObject DataObject { get; }
        IObjectBuilder SetAttribute(string name, string value);
        IObjectBuilder SetAttribute(string name, long value);
        IObjectBuilder SetAttribute(string name, double value);
        IObjectBuilder SetAttribute(string name, decimal value);
        IObjectBuilder SetAttribute(string name, DateTime value);
        IObjectBuilder SetCreator(int personId);
        IObjectBuilder MakeSecret();
        IObjectBuilder AddAccessRecords(int orgUnitId, AccessLevel accessLevel, DateTime validThrough, AccessInheritance inheritance, AccessType type, params int[] typeIds);
        IObjectBuilder AddFile(string name, Stream stream, DateTime created, DateTime accessed, DateTime modified);
    }
}
