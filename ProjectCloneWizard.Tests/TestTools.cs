/*
 * Builds Moq doubles of the SDK interfaces and node view models for the wizard tests. Item and
 * type mocks come with empty collections, so code under test can read them without extra setup.
 * The overloads chain down to the two-argument GetIDataObjectMock and GetNodeViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;
using DynamicData;
using Moq;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;

namespace ProjectCloneWizard.Tests
{
    internal class TestTools
    {
        public static NodeViewModel GetNodeViewModel(Mock<IDataObject> dataObjectMock, Mock<IDataObjectService> dataObjectServiceMock)
        {
            // The node key is a fresh random Guid, unrelated to the object's own Id.
            return new NodeViewModel(
               new Node<IDataObject, Guid>(dataObjectMock.Object, Guid.NewGuid()),
               dataObjectServiceMock.Object,
               false,
               null);
        }

        /// <summary>
        /// When id is omitted, every mock made here shares the same default Guid as its Id.
        /// </summary>
        public static Mock<IDataObject> GetIDataObjectMock(Mock<IType> type, Guid id = new Guid())
        {
            var dataObjectMock = new Mock<IDataObject>();
            dataObjectMock.Setup(d => d.Type).Returns(type.Object);
            dataObjectMock.Setup(d => d.Attributes).Returns(new Dictionary<string, object>());
            dataObjectMock.Setup(d => d.Access2).Returns(new ReadOnlyCollection<IAccessRecord>(new List<IAccessRecord>()));
            dataObjectMock.Setup(d => d.Children).Returns(new ReadOnlyCollection<Guid>(new List<Guid>()));
            dataObjectMock.Setup(d => d.Files).Returns(new ReadOnlyCollection<IFile>(new List<IFile>()));
            dataObjectMock.Setup(d => d.Id).Returns(id);
            return dataObjectMock;
        }

        public static Mock<IDataObject> GetIDataObjectMock(Guid id = new Guid())
        {
            return GetIDataObjectMock(GetITypeMock(), id);
        }

        internal static NodeViewModel GetNodeViewModel(Guid id = new Guid())
        {
            // Its service mock has no DataObjects setup, unlike the one from
            // GetIDataObjectServiceMock.
            return GetNodeViewModel(GetIDataObjectMock(GetITypeMock(), id), new Mock<IDataObjectService>());
        }



        public static Mock<IType> GetITypeMock()
        {
            var typeMock = new Mock<IType>();
            typeMock.Setup(t => t.Attributes).Returns(new ReadOnlyCollection<IAttribute>(new List<IAttribute>()));
            // Starts empty, so tests add type ids here to let a parent type accept a child type.
            typeMock.Setup(t => t.Children).Returns(new ReadOnlyCollection<int>(new List<int>()));
            return typeMock;
        }

        /// <summary>
        /// A service mock with a real, empty object cache, as the tree view model connects to it.
        /// </summary>
        public static Mock<IDataObjectService> GetIDataObjectServiceMock()
        {
            var serviceMock = new Mock<IDataObjectService>();
            // Keyed by each object's Id and handed out through its read-only observable view.
            serviceMock.Setup(s => s.DataObjects).Returns(new SourceCache<IDataObject, Guid>(x => x.Id).AsObservableCache());
            return serviceMock;
        }

        public static Mock<IPerson> GetIPersonMock()
        {
            return new Mock<IPerson>();
        }
    }
}
