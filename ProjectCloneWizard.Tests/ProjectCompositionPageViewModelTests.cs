/*
 * NUnit tests for ProjectCompositionPageViewModel, each built from a CreationInfo holding a
 * template node's source and a factory whose GetService returns a mocked data object service.
 * SetUp recreates both mocks before every test, so no state carries between tests. The tests check
 * the title text, that a second Load keeps the same tree, and, in a skipped test, that Load fills
 * CreationInfo.ObjectsNodes.
 */
using System;
using System.Linq;
using Welletec.Pilot.SDK;
using Moq;
using NUnit.Framework;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    class ProjectCompositionPageViewModelTests
    {
        #region Fields (2)

        private Mock<IDataObjectService> _dataObjectServiceMock;

        private Mock<IDataObjectServiceFactory> _dataObjectServiceFactoryMock;

        #endregion Fields

        [SetUp]
        public void SetUp()
        {
            _dataObjectServiceMock = TestTools.GetIDataObjectServiceMock();
            _dataObjectServiceFactoryMock = new Mock<IDataObjectServiceFactory>();
            // Every GetService call returns the same mock, so the view model reads the data
            // prepared by TestTools.GetIDataObjectServiceMock.
            _dataObjectServiceFactoryMock.Setup(f => f.GetService()).Returns(_dataObjectServiceMock.Object);
        }

        #region Methods

        [Test]
        public void should_return_correct_values()
        {
            var sut = new ProjectCompositionPageViewModel(new CreationInfo
            {
                Template = TestTools.GetNodeViewModel().Source
            }, _dataObjectServiceFactoryMock.Object);

            var expectedTitle = "Шаг 2 из 4. Выберите необходимые элементы состава";
            var actualTitle = sut.GetTitle();
            Assert.AreEqual(expectedTitle, actualTitle);

            actualTitle = sut.GetTemplateName();
            // The template here comes from the parameterless GetNodeViewModel, and for it
            // GetTemplateName is expected to return null.
            Assert.IsNull(actualTitle);
        }

        [Test]
        public void should_not_load_tree_twice()
        {
            var sut = new ProjectCompositionPageViewModel(new CreationInfo
            {
                Template = TestTools.GetNodeViewModel(Guid.NewGuid()).Source
            }, _dataObjectServiceFactoryMock.Object);

            sut.Load();

            var objectsTreeViewModel = sut.ObjectsTreeViewModel;

            Assert.NotNull(objectsTreeViewModel);

            sut.Load();

            // AreSame compares references, so rebuilding an equal tree on the second Load would
            // fail this check.
            Assert.AreSame(objectsTreeViewModel, sut.ObjectsTreeViewModel);
        }

        /// <summary>
        /// The Ignore attribute makes NUnit skip this test, so its assertions never run.
        /// </summary>
        [Test]
        [Ignore("Sidorov Мир пока не готов. Надо переписать тест.")]
        public void should_set_object_nodes_to_result()
        {
            var createInfo = new CreationInfo
            {
                Template = TestTools.GetNodeViewModel(Guid.NewGuid()).Source
            };

            var sut = new ProjectCompositionPageViewModel(createInfo, _dataObjectServiceFactoryMock.Object);

            sut.Load();

            Assert.NotNull(createInfo.ObjectsNodes);
            // The expected ObjectsNodes count equals the tree's top-level Nodes count.
            Assert.AreEqual(createInfo.ObjectsNodes.Count, sut.ObjectsTreeViewModel.Nodes.Count);
        }
        #endregion Methods
    }
}
