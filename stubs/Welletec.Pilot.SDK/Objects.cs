// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK): the objects, types, people and
// repositories that the client hands to a plug-in. The client implements these interfaces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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

    public interface IAttribute
    {
        string Name { get; }
        string Title { get; }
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
        IDictionary<string, object> Attributes { get; }
        IFilesSnapshot ActualFileSnapshot { get; }
    }

    public interface IObjectsRepository
    {
        IPerson GetCurrentPerson();
        IPerson GetPerson(int id);
        AccessLevel GetCurrentAccess(Guid objectId, int personId);
    }

    public interface IObjectModifier
    {
        IObjectBuilder Edit(IDataObject obj);
        void Apply();
    }

    public interface IObjectBuilder
    {
        IObjectBuilder SetAttribute(string name, string value);
    }
}
