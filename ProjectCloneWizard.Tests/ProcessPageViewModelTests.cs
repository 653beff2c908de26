/*
 * Runs ProcessPageViewModel through its Start method with mocked Pilot services and checks which
 * builder and modifier calls it makes. Each test fills a CreationInfo with a template, a parent
 * and object or storage node trees, then calls StartViewModel. StartViewModel wires the mocks so
 * every CreateById returns one shared builder mock and the asynchronous object fetch resolves to a
 * list the test supplies. The tests then count CreateById, AddAccessRecords, MakeSecret and Apply
 * calls. The fetch goes through the static AsyncMethodsExtensions.AsyncMethods hook, so
 * StartViewModel replaces that hook before it builds the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Extensions;
using Moq;
using NUnit.Framework;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    internal class ProcessPageViewModelTests
    {
        /// <summary>
        /// These mocks are recreated in SetUp before every test, so the call counts verified in one
        /// test never include calls from another. StartViewModel adds the setups that all tests
        /// share.
        /// </summary>
        private Mock<IDataObjectService> _dataObjectServiceMock;
        private Mock<IObjectModifier> _objectModifierMock;
        private Mock<IObjectsRepository> _objectRepositoryMock;
        private Mock<IFileProvider> _fileProviderMock;
        private Mock<IObjectBuilder> _objectBuilderMock;

        [SetUp]
        public void SetUp()
        {
            _dataObjectServiceMock = new Mock<IDataObjectService>();
            _objectModifierMock = new Mock<IObjectModifier>();
            _objectRepositoryMock = new Mock<IObjectsRepository>();
            _fileProviderMock = new Mock<IFileProvider>();
            _objectBuilderMock = new Mock<IObjectBuilder>();
        }

        /// <summary>
        /// One fetched object with default mock values is enough for the operation to run to the
        /// end, where the modifier's changes must be applied exactly once.
        /// </summary>
        [Test]
        public async Task should_call_apply_once()
        {
            var creationInfo = NewCreationInfo();
            var objectMock = TestTools.GetIDataObjectMock().Object;
            var list = new List<IDataObject> { objectMock };

            // The task is created unstarted. StartViewModel starts it only when the view model
            // asks for objects.
            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => list));

            _objectModifierMock.Verify(m => m.Apply(), Times.Once);
        }

        /// <summary>
        /// One child of the template carries one access record and copying object access is on, so
        /// the record must reach the builder as a non-inherited Allow record.
        /// </summary>
        [Test]
        public async Task should_add_access_to_objects()
        {
            var creationInfo = NewCreationInfo();

            var dataObjectMock = TestTools.GetIDataObjectMock();
            var dataAccessRecordMock = new Mock<IAccessRecord>();
            // Access is an IAccess mock with nothing set up, so all its members return Moq
            // defaults. The verification below accepts any type ids.
            dataAccessRecordMock.Setup(a => a.Access)
                .Returns(new Mock<IAccess>().Object);
            var list = new List<IAccessRecord> { dataAccessRecordMock.Object };

            dataObjectMock.Setup(o => o.Id).Returns(Guid.NewGuid());
            // Giving the object the template's id as its parent places it under the template being
            // cloned.
            dataObjectMock.Setup(o => o.ParentId).Returns(creationInfo.Template.Id);
            dataObjectMock.Setup(o => o.Access2).Returns(new ReadOnlyCollection<IAccessRecord>(list));

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };

            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            creationInfo.CopyAccessForObjects = true;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            // AtLeastOnce only requires that a matching record reached the builder. Further calls
            // with the same shape do not fail the test.
            _objectBuilderMock.Verify(m => m.AddAccessRecords(It.IsAny<int>(), It.IsAny<AccessLevel>(),
                It.IsAny<DateTime>(), AccessInheritance.NotInherited, AccessType.Allow, It.IsAny<int[]>()), Times.AtLeastOnce);
        }

        /// <summary>
        /// The deny record's type and its type ids {1, 2, 3} must be passed to AddAccessRecords
        /// unchanged.
        /// </summary>
        [Test]
        public async Task should_add_access_to_objects_deny()
        {
            var creationInfo = NewCreationInfo();

            var dataObjectMock = TestTools.GetIDataObjectMock();

            var access = new Mock<IAccess>();
            access.Setup(x => x.Type).Returns(AccessType.Deny);
            access.Setup(x => x.TypeIds).Returns(new int[] { 1, 2, 3 });

            var dataAccessRecordMock = new Mock<IAccessRecord>();
            dataAccessRecordMock.Setup(a => a.Access).Returns(access.Object);

            var list = new List<IAccessRecord> { dataAccessRecordMock.Object };

            dataObjectMock.Setup(o => o.Id).Returns(Guid.NewGuid());
            dataObjectMock.Setup(o => o.ParentId).Returns(creationInfo.Template.Id);
            dataObjectMock.Setup(o => o.Access2).Returns(new ReadOnlyCollection<IAccessRecord>(list));

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };

            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            creationInfo.CopyAccessForObjects = true;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            // Moq compares an enumerable constant argument element by element. This fresh {1, 2,
            // 3} array therefore matches the ids the view model passes, even though it is a
            // different array instance.
            _objectBuilderMock.Verify(m => m.AddAccessRecords(It.IsAny<int>(), It.IsAny<AccessLevel>(),
                It.IsAny<DateTime>(), AccessInheritance.NotInherited, AccessType.Deny, new int[] { 1, 2, 3 }), Times.AtLeastOnce);
        }

        /// <summary>
        /// CopyAccessForObjects is false, so no access record may be copied from the object, even
        /// though the object has one.
        /// </summary>
        [Test]
        public async Task should_no_access_to_objects()
        {
            var creationInfo = NewCreationInfo();

            var dataObjectMock = TestTools.GetIDataObjectMock();

            var list = new List<IAccessRecord> { new Mock<IAccessRecord>().Object };

            dataObjectMock.Setup(o => o.Id).Returns(Guid.NewGuid());
            dataObjectMock.Setup(o => o.ParentId).Returns(creationInfo.Template.Id);
            // AsReadOnly is passed as a method group, so Returns treats it as a factory and builds
            // a new read-only wrapper each time Access2 is read.
            dataObjectMock.Setup(o => o.Access2).Returns(list.AsReadOnly);

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };

            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            creationInfo.CopyAccessForObjects = false;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            _objectBuilderMock.Verify(m => m.AddAccessRecords(It.IsAny<int>(), It.IsAny<AccessLevel>(),
                It.IsAny<DateTime>(), AccessInheritance.NotInherited, AccessType.Allow), Times.Never);
        }

        /// <summary>
        /// The same kind of object now sits in the storage tree. Only file access copying is on,
        /// and ObjectsNodes stays as the empty tree from NewCreationInfo, so exactly one
        /// AddAccessRecords call is expected.
        /// </summary>
        [Test]
        public async Task should_add_access_to_files()
        {
            var creationInfo = NewCreationInfo();

            var dataObjectMock = TestTools.GetIDataObjectMock();
            var dataAccessRecordMock = new Mock<IAccessRecord>();
            dataAccessRecordMock.Setup(a => a.Access)
                .Returns(new Mock<IAccess>().Object);
            var list = new List<IAccessRecord> { dataAccessRecordMock.Object };

            dataObjectMock.Setup(o => o.Id).Returns(Guid.NewGuid());
            dataObjectMock.Setup(o => o.ParentId).Returns(creationInfo.Template.Id);
            dataObjectMock.Setup(o => o.Access2).Returns(new ReadOnlyCollection<IAccessRecord>(list));

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };

            creationInfo.StorageNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            creationInfo.CopyAccessForFiles = true;
            creationInfo.CopyAccessForObjects = false;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            _objectBuilderMock.Verify(m => m.AddAccessRecords(It.IsAny<int>(), It.IsAny<AccessLevel>(),
                It.IsAny<DateTime>(), AccessInheritance.NotInherited, AccessType.Allow, It.IsAny<int[]>()), Times.Once);
        }

        [Test]
        public async Task should_add_access_to_files_and_objects()
        {
            var creationInfo = NewCreationInfo();

            var dataObjectMock = TestTools.GetIDataObjectMock();
            var dataAccessRecordMock = new Mock<IAccessRecord>();
            dataAccessRecordMock.Setup(a => a.Access)
                .Returns(new Mock<IAccess>().Object);
            var list = new List<IAccessRecord> { dataAccessRecordMock.Object };

            dataObjectMock.Setup(o => o.Id).Returns(Guid.NewGuid());
            dataObjectMock.Setup(o => o.ParentId).Returns(creationInfo.Template.Id);
            dataObjectMock.Setup(o => o.Access2).Returns(new ReadOnlyCollection<IAccessRecord>(list));

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };

            creationInfo.StorageNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            // The same node is placed in both trees. With both flags on, its single record is
            // copied once per tree, which gives the Exactly(2) count below.
            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);
            creationInfo.CopyAccessForFiles = true;
            creationInfo.CopyAccessForObjects = true;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            _objectBuilderMock.Verify(m => m.AddAccessRecords(It.IsAny<int>(), It.IsAny<AccessLevel>(),
                It.IsAny<DateTime>(), AccessInheritance.NotInherited, AccessType.Allow, It.IsAny<int[]>()), Times.Exactly(2));
        }

        /// <summary>
        /// Each tree holds one node, but only the storage node is checked.
        /// </summary>
        [Test]
        public async Task should_add_only_checked_files()
        {
            var creationInfo = NewCreationInfo();

            var objectId = Guid.NewGuid();
            var type = TestTools.GetITypeMock();
            type.Setup(t => t.Name).Returns("Type1");

            var dataObjectMock = TestTools.GetIDataObjectMock(type, objectId);

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };
            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);

            var storageId = Guid.NewGuid();
            var storageType = TestTools.GetITypeMock();
            storageType.Setup(t => t.Name).Returns("StorageType");

            var dataStorageObjectMock = TestTools.GetIDataObjectMock(storageType, storageId);

            var storageNode = TestTools.GetNodeViewModel(dataStorageObjectMock, _dataObjectServiceMock);

            var storageNodes = new ObservableCollection<NodeViewModel> { storageNode };
            creationInfo.StorageNodes = new ReadOnlyObservableCollection<NodeViewModel>(storageNodes);

            // GetTypes returns both mocked types. The verifications below tell the two types apart
            // by instance.
            _objectRepositoryMock.Setup(r => r.GetTypes())
                .Returns(new[] { type.Object, storageType.Object });

            objectNode.IsChecked = false;
            storageNode.IsChecked = true;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object, dataStorageObjectMock.Object }));

            // Two creations are expected: exactly one with storageType for the checked storage
            // node, and none with Type1. The remaining call therefore uses a third type, such as
            // the one StartViewModel sets up for the template's type name.
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<IType>()), Times.Exactly(2));
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), storageType.Object), Times.Once);
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), type.Object), Times.Never);
        }

        [Test]
        public async Task should_add_only_checked_objects()
        {
            var creationInfo = NewCreationInfo();

            var objectId = Guid.NewGuid();
            var type = TestTools.GetITypeMock();
            type.Setup(t => t.Name).Returns("Type1");

            var dataObjectMock = TestTools.GetIDataObjectMock(type, objectId);

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };
            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);

            var storageId = Guid.NewGuid();
            var storageType = TestTools.GetITypeMock();
            storageType.Setup(t => t.Name).Returns("StorageType");

            var dataStorageObjectMock = TestTools.GetIDataObjectMock(storageType, storageId);

            var storageNode = TestTools.GetNodeViewModel(dataStorageObjectMock, _dataObjectServiceMock);

            var storageNodes = new ObservableCollection<NodeViewModel> { storageNode };
            creationInfo.StorageNodes = new ReadOnlyObservableCollection<NodeViewModel>(storageNodes);

            _objectRepositoryMock.Setup(r => r.GetTypes())
                .Returns(new[] { type.Object, storageType.Object });

            objectNode.IsChecked = true;
            storageNode.IsChecked = false;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object, dataStorageObjectMock.Object }));

            // This mirrors the previous test. Of the two creations, one uses Type1 for the checked
            // object node and none uses StorageType for the unchecked storage node.
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<IType>()), Times.Exactly(2));
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), type.Object), Times.Once);
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), storageType.Object), Times.Never);
        }

        [Test]
        public async Task should_not_add_any_objects()
        {
            var creationInfo = NewCreationInfo();

            var objectId = Guid.NewGuid();
            var type = TestTools.GetITypeMock();
            type.Setup(t => t.Name).Returns("Type1");

            // In this test types are resolved by name through GetType, not through GetTypes.
            _objectRepositoryMock.Setup(r => r.GetType("Type1")).Returns(type.Object);

            var dataObjectMock = TestTools.GetIDataObjectMock(type, objectId);

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var nodes = new ObservableCollection<NodeViewModel> { objectNode };
            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);

            var storageId = Guid.NewGuid();
            var storageType = TestTools.GetITypeMock();
            storageType.Setup(t => t.Name).Returns("StorageType");

            _objectRepositoryMock.Setup(r => r.GetType("StorageType")).Returns(storageType.Object);

            var dataStorageObjectMock = TestTools.GetIDataObjectMock(storageType, storageId);

            var storageNode = TestTools.GetNodeViewModel(dataStorageObjectMock, _dataObjectServiceMock);

            var storageNodes = new ObservableCollection<NodeViewModel> { storageNode };
            creationInfo.StorageNodes = new ReadOnlyObservableCollection<NodeViewModel>(storageNodes);

            objectNode.IsChecked = false;
            storageNode.IsChecked = false;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object, dataStorageObjectMock.Object }));

            // With both nodes unchecked only one CreateById call remains, and it uses neither
            // node's type: 1 in total, 0 with Type1 and 0 with StorageType.
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<IType>()), Times.Once);
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), type.Object), Times.Never);
            _objectModifierMock.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), storageType.Object), Times.Never);
        }

        /// <summary>
        /// A node in the object tree is marked secret, while the template from NewCreationInfo
        /// keeps its default IsSecret value.
        /// </summary>
        [Test]
        public async Task should_create_secret_project()
        {
            var objectId = Guid.NewGuid();
            var type = TestTools.GetITypeMock();
            type.Setup(t => t.Name).Returns("Type1");

            _objectRepositoryMock.Setup(r => r.GetType("Type1")).Returns(type.Object);

            var dataObjectMock = TestTools.GetIDataObjectMock(type, objectId);
            dataObjectMock.Setup(o => o.IsSecret).Returns(true);

            var objectNode = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var creationInfo = NewCreationInfo();
            var nodes = new ObservableCollection<NodeViewModel> { objectNode };
            creationInfo.ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(nodes);

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject> { dataObjectMock.Object }));

            // The single secret object in the tree must lead to exactly one MakeSecret call on the
            // shared builder.
            _objectBuilderMock.Verify(b => b.MakeSecret(), Times.Once);
        }

        [Test]
        public async Task should_create_not_secret_project()
        {
            var dataObjectMock = TestTools.GetIDataObjectMock();
            dataObjectMock.Setup(o => o.IsSecret).Returns(false);

            var node = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock).Source;

            var creationInfo = NewCreationInfo();
            // The template itself is non-secret and the fetch returns an empty list, so nothing in
            // the setup is secret and MakeSecret must never be called.
            creationInfo.Template = node;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject>()));

            _objectBuilderMock.Verify(b => b.MakeSecret(), Times.Never);
        }

        [Test]
        public async Task should_create_secret_objects()
        {
            var dataObjectMock = TestTools.GetIDataObjectMock();
            dataObjectMock.Setup(o => o.IsSecret).Returns(true);

            var node = TestTools.GetNodeViewModel(dataObjectMock, _dataObjectServiceMock);

            var creationInfo = NewCreationInfo();
            // Here the template is secret and no objects are fetched, so the template is the only
            // secret object in the setup.
            creationInfo.Template = node.Source;

            await StartViewModel(creationInfo,
                new Task<IList<IDataObject>>(() => new List<IDataObject>()));

            _objectBuilderMock.Verify(b => b.MakeSecret(), Times.Once);
        }

        /// <summary>
        /// Builds the minimum input every test starts from: a template taken from a default node, a
        /// parent object, an empty attribute map and an empty object tree. StorageNodes is not set
        /// here, so tests that use it assign their own.
        /// </summary>
        private static CreationInfo NewCreationInfo()
        {
            var creationInfo = new CreationInfo
            {
                Template = TestTools.GetNodeViewModel().Source,
                Parent = TestTools.GetIDataObjectMock().Object,
                Attributes = new Dictionary<string, DValue>(),
                ObjectsNodes =
                    new ReadOnlyObservableCollection<NodeViewModel>(new ObservableCollection<NodeViewModel>())
            };

            return creationInfo;
        }

        /// <summary>
        /// This is the shared arrange-and-act step. Callers pass the fetched objects as an
        /// unstarted task, which this method starts once the view model requests objects.
        /// </summary>
        private async Task StartViewModel(CreationInfo creationInfo, Task<IList<IDataObject>> res)
        {
            // The type name is read from creationInfo.Template when this setup runs. Tests that
            // replace Template must therefore do so before calling this method.
            _objectRepositoryMock.Setup(r => r.GetType(creationInfo.Template.Type.Name))
                .Returns(TestTools.GetITypeMock().Object);

            // Every CreateById call returns the same builder mock, whatever its ids and type.
            // Builder verifications therefore count calls from all created objects together.
            _objectModifierMock.Setup(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<IType>()))
                .Returns(_objectBuilderMock.Object);

            // SetCreator returns the builder itself, so chained builder calls keep acting on the
            // same mock.
            _objectBuilderMock.Setup(b => b.SetCreator(It.IsAny<int>())).Returns(_objectBuilderMock.Object);
            // The argument is evaluated once when the setup runs, so every read of DataObject
            // returns the same object mock.
            _objectBuilderMock.Setup(b => b.DataObject).Returns(TestTools.GetIDataObjectMock().Object);

            var asyncMethodsMock = new Mock<IAsyncMethods>();

            // The factory form of Returns runs the lambda on each call. Because a Task can be
            // started only once, a second GetObjectsAsync call in the same test would throw
            // InvalidOperationException.
            asyncMethodsMock.Setup(f => f.GetObjectsAsync(It.IsAny<IObjectsRepository>(), It.IsAny<IEnumerable<Guid>>(), It.IsAny<CancellationToken>()))
                .Returns(() =>
                {
                    // Without Start the cold task would never complete, and awaiting
                    // viewModel.Start below would never finish.
                    res.Start();

                    return res;
                });

            // AsyncMethods is static, so this assignment affects every reader of the hook. Each
            // test sets it again before constructing the view model.
            AsyncMethodsExtensions.AsyncMethods = asyncMethodsMock.Object;

            // The file provider mock has no setups, so any calls to it return Moq defaults.
            var viewModel = new ProcessPageViewModel(creationInfo, _objectModifierMock.Object,
                _objectRepositoryMock.Object, _fileProviderMock.Object);

            // Awaiting Start lets all mocked calls finish before the calling test runs its
            // verifications.
            await viewModel.Start();
        }
    }
}
