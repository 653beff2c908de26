/*
 * Tests the clone wizard's jobs against Moq mocks: copying an element's structure, the pages that
 * fill the shared CreationInfo, going back to choose another template, updating an existing
 * project, and reporting a failed process on the finish page. SetUp replaces the static
 * AsyncMethodsExtensions.AsyncMethods with a mock backed by the _objects dictionary. Each test
 * therefore registers its objects through Object and links them with AddChild before running the
 * code under test. Most checks read the CreateById calls recorded on _modifier, whose arguments
 * are the new id, the parent id and the type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using Moq;
using NUnit.Framework;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using ProjectCloneWizard.ViewModels;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Extensions;
using Welletec.Pilot.SDK.ObjectCard;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    public class WizardJobsTests
    {
        private Mock<IObjectModifier> _modifier;
        private Mock<IObjectsRepository> _repository;
        private Dictionary<Guid, IDataObject> _objects;

        [SetUp]
        public void SetUp()
        {
            // DefaultValue.Mock makes unset members with mockable return types answer with a mock
            // instead of null, so the code under test can go on calling what CreateById returns.
            _modifier = new Mock<IObjectModifier> { DefaultValue = DefaultValue.Mock };
            _repository = new Mock<IObjectsRepository>();
            _objects = new Dictionary<Guid, IDataObject>();
            var asyncMethods = new Mock<IAsyncMethods>();
            // Answers only the requested ids that are registered in _objects, in request order,
            // and drops the rest, so a test controls exactly which objects the code can load.
            asyncMethods.Setup(a => a.GetObjectsAsync(It.IsAny<IObjectsRepository>(), It.IsAny<IEnumerable<Guid>>(), It.IsAny<CancellationToken>()))
                .Returns<IObjectsRepository, IEnumerable<Guid>, CancellationToken>((r, ids, t) =>
                    Task.FromResult<IList<IDataObject>>(ids.Where(_objects.ContainsKey).Select(id => _objects[id]).ToList()));
            AsyncMethodsExtensions.AsyncMethods = asyncMethods.Object;
        }

        /// <summary>
        /// Creates a registered object mock with a fresh id and the given parent; tests pass
        /// Guid.Empty when AddChild will set the parent later.
        /// </summary>
        private Mock<IDataObject> Object(Guid parentId)
        {
            var obj = TestTools.GetIDataObjectMock(Guid.NewGuid());
            obj.Setup(o => o.ParentId).Returns(parentId);
            // With an empty map no child counts as a storage item, so every child belongs to the
            // list view.
            obj.Setup(o => o.TypesByChildren).Returns(new Dictionary<Guid, int>());
            _objects[obj.Object.Id] = obj.Object;
            return obj;
        }

        private static void AddChild(Mock<IDataObject> parent, Mock<IDataObject> child)
        {
            // Appends to whatever Children the parent already returns, so several AddChild calls
            // on one parent accumulate.
            var children = parent.Object.Children.Concat(new[] { child.Object.Id }).ToList();
            parent.Setup(o => o.Children).Returns(new ReadOnlyCollection<Guid>(children));
            // Both directions of the link are set because the copy code matches on ParentId, while
            // the structure callback in the template test walks Children.
            child.Setup(o => o.ParentId).Returns(parent.Object.Id);
        }

        /// <summary>
        /// Finds the one CreateById call whose type argument is this source's type object and
        /// returns its parent argument; Single throws on zero or several matches, so each checked
        /// object needs a type instance of its own.
        /// </summary>
        private Guid CreatedUnder(IDataObject source) =>
            (Guid)_modifier.Invocations.Single(i => i.Method.Name == "CreateById" && i.Arguments[2] == source.Type).Arguments[1];

        [Test]
        public async Task Copy_structure_copies_the_element_with_its_structure_next_to_it_or_under_the_target()
        {
            // The root's own parent: a copy made without a target must be created under this id.
            var sourceParent = Guid.NewGuid();
            var root = Object(sourceParent);
            root.Setup(o => o.Type).Returns(TestTools.GetITypeMock().Object);
            var folder = Object(Guid.Empty);
            folder.Setup(o => o.Type).Returns(TestTools.GetITypeMock().Object);
            var document = Object(Guid.Empty);
            AddChild(root, folder);
            AddChild(folder, document);
            var service = new CopyStructureService(_repository.Object, _modifier.Object);

            var copyId = await service.CopyStructure(root.Object);

            _modifier.Verify(m => m.CreateById(copyId, sourceParent, root.Object.Type));
            // The folder copy's new id is the first argument of its CreateById call; the document
            // must land under it, not under the source folder.
            var folderCopyId = (Guid)_modifier.Invocations.Single(i => i.Method.Name == "CreateById" && i.Arguments[2] == folder.Object.Type).Arguments[0];
            Assert.That(CreatedUnder(folder.Object), Is.EqualTo(copyId));
            Assert.That(CreatedUnder(document.Object), Is.EqualTo(folderCopyId));
            _modifier.Verify(m => m.Apply(), Times.Once);

            // Clearing the recorded calls lets the second copy, made with the same service, be
            // checked on its own.
            _modifier.Invocations.Clear();
            var target = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object;
            // Pasting under a target must put the root copy under target.Id with a fresh id.
            var pastedId = await service.CopyStructure(root.Object, target);
            _modifier.Verify(m => m.CreateById(pastedId, target.Id, root.Object.Type));
            Assert.That(pastedId, Is.Not.EqualTo(copyId));
        }

        [Test]
        public void The_composition_and_files_pages_fill_the_creation_info()
        {
            var creationInfo = new CreationInfo { Template = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object };
            var factory = new Mock<IDataObjectServiceFactory>();
            // The lambda runs on every GetService call, so the two pages get separate services and
            // separate node collections.
            factory.Setup(f => f.GetService()).Returns(() => TestTools.GetIDataObjectServiceMock().Object);
            var composition = new ProjectCompositionPageViewModel(creationInfo, factory.Object);
            var files = new FilesAndFolderPageViewModel(creationInfo, factory.Object);

            composition.Load();
            files.Load();
            composition.CopyAccessForObjects = true;
            files.CopyAccessForFiles = true;

            Assert.That(creationInfo.ObjectsNodes, Is.SameAs(composition.ObjectsTreeViewModel.Nodes));
            Assert.That(creationInfo.StorageNodes, Is.SameAs(files.ObjectsTreeViewModel.Nodes));
            Assert.That(creationInfo.StorageNodes, Is.Not.SameAs(creationInfo.ObjectsNodes));
            Assert.That(creationInfo.CopyAccessForObjects && creationInfo.CopyAccessForFiles, Is.True);
        }

        [Test]
        public async Task After_back_and_another_template_the_wizard_shows_and_copies_that_template_s_children()
        {
            var templateA = Object(Guid.Empty);
            var childOfA = Object(Guid.Empty);
            childOfA.Setup(o => o.Type).Returns(TestTools.GetITypeMock().Object);
            AddChild(templateA, childOfA);
            var templateB = Object(Guid.Empty);
            var childOfB = Object(Guid.Empty);
            childOfB.Setup(o => o.Type).Returns(TestTools.GetITypeMock().Object);
            AddChild(templateB, childOfB);
            var factory = new Mock<IDataObjectServiceFactory>();
            // Each GetService call yields a fresh cache, which the mocked GetElementStructureAsync
            // fills with the registered children of the requested id, so a page's tree holds just
            // the template's direct children.
            factory.Setup(f => f.GetService()).Returns(() =>
            {
                var cache = new SourceCache<IDataObject, Guid>(x => x.Id);
                var service = new Mock<IDataObjectService>();
                service.Setup(s => s.DataObjects).Returns(cache.AsObservableCache());
                service.Setup(s => s.GetElementStructureAsync(It.IsAny<Guid>(), It.IsAny<Action>(), It.IsAny<bool>()))
                    .Callback<Guid, Action, bool>((id, nothingLoaded, isAddParent) => cache.AddOrUpdate(_objects[id].Children.Select(c => _objects[c])));
                return service.Object;
            });
            var creationInfo = new CreationInfo { Parent = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object };
            var select = new SelectProjectTemplatePageViewModel(creationInfo, TestTools.GetIDataObjectServiceMock().Object);
            var composition = new ProjectCompositionPageViewModel(creationInfo, factory.Object);
            var cardProvider = new Mock<IObjectCardControlProvider> { DefaultValue = DefaultValue.Mock };
            var card = new ProjectCardPageViewModel(creationInfo, cardProvider.Object);

            // The card checks below require this selection to become CreationInfo.Template, which
            // the composition and card pages then read.
            select.ObjectsTreeViewModel.SelectedItem = TestTools.GetNodeViewModel(templateA, TestTools.GetIDataObjectServiceMock());
            composition.Load();
            // A second LoadCard for the same template must not create another card, as the
            // Times.Once checks require.
            card.LoadCard();
            card.LoadCard();
            select.ObjectsTreeViewModel.SelectedItem = TestTools.GetNodeViewModel(templateB, TestTools.GetIDataObjectServiceMock());
            composition.Load();
            card.LoadCard();
            await new ProcessPageViewModel(creationInfo, _modifier.Object, _repository.Object, Mock.Of<IFileProvider>()).Start();

            Assert.That(composition.ObjectsTreeViewModel.Nodes.Select(n => n.Id), Is.EqualTo(new[] { childOfB.Object.Id }));
            Assert.That(creationInfo.ObjectsNodes, Is.SameAs(composition.ObjectsTreeViewModel.Nodes));
            // After the reload only B's child is copied, and A's child never is.
            _modifier.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), childOfB.Object.Type), Times.Once);
            _modifier.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), childOfA.Object.Type), Times.Never);
            cardProvider.Verify(p => p.GetNewObjectCardControl(templateA.Object.Type, It.IsAny<IDictionary<string, object>>()), Times.Once);
            cardProvider.Verify(p => p.GetNewObjectCardControl(templateB.Object.Type, It.IsAny<IDictionary<string, object>>()), Times.Once);
        }

        [Test]
        public async Task Updating_a_project_adds_the_structure_into_it_without_a_new_root()
        {
            var template = Object(Guid.Empty);
            var folder = Object(Guid.Empty);
            folder.Setup(o => o.Type).Returns(TestTools.GetITypeMock().Object);
            AddChild(template, folder);
            var project = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object;
            var creationInfo = new CreationInfo
            {
                Parent = project, Template = template.Object,
                ObjectsNodes = new ReadOnlyObservableCollection<NodeViewModel>(new ObservableCollection<NodeViewModel>
                    { TestTools.GetNodeViewModel(folder, TestTools.GetIDataObjectServiceMock()) })
            };

            // The update page must not create a root: the single CreateById is the folder, placed
            // directly under the project, which also becomes the element to show.
            await new UpdateStructProcessPageViewModel(creationInfo, _modifier.Object, _repository.Object, Mock.Of<IFileProvider>()).Start();

            _modifier.Verify(m => m.CreateById(It.IsAny<Guid>(), It.IsAny<Guid>(), It.IsAny<IType>()), Times.Once);
            Assert.That(CreatedUnder(folder.Object), Is.EqualTo(project.Id));
            Assert.That(creationInfo.ObjectIdToShow, Is.EqualTo(project.Id));
        }

        [Test]
        public async Task The_finish_page_reports_an_error_of_the_process()
        {
            // No node trees are set, so the process has nothing to copy besides the root.
            var creationInfo = new CreationInfo
            {
                Parent = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object, Template = Object(Guid.Empty).Object
            };
            _modifier.Setup(m => m.Apply()).Throws(new InvalidOperationException("нет прав"));
            var process = new ProcessPageViewModel(creationInfo, _modifier.Object, _repository.Object, Mock.Of<IFileProvider>());
            var navigatedNext = false;
            process.NavigateNext += (s, e) => navigatedNext = true;

            await process.Start();
            var finish = new FinishPageViewModel(creationInfo);
            finish.Load();

            // The process still completes and navigates on after the failure; ObjectIdToShow stays
            // at its default because it is assigned only after a successful Apply.
            Assert.That(navigatedNext && process.CanGoNext(), Is.True);
            Assert.That(creationInfo.ObjectIdToShow, Is.EqualTo(Guid.Empty));
            Assert.That(finish.Message, Does.Contain("нет прав"));
        }
    }
}
