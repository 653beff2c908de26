/*
 * Unit tests for the page view model that chooses the template item: its fixed texts, when it lets
 * the wizard move forward, and what it records on selection. Each test builds a CreationInfo and
 * the shared service mock, then constructs the view model. Each drives it only by setting the
 * selected item of its objects tree. The result is read back through CanGoNext, the CreationInfo
 * passed in, or the UpdateState event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK;
using DynamicData;
using Moq;
using NUnit.Framework;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard.Tests
{
    [TestFixture]
    internal class SelectProjectTemplatePageViewModelTests
    {
        /// <summary>
        /// Recreated by SetUp before every test, so no test sees setups left by another.
        /// </summary>
        private Mock<IDataObjectService> _dataObjectServiceMock;

        [SetUp]
        public void SetUp()
        {
            _dataObjectServiceMock = TestTools.GetIDataObjectServiceMock();
        }

        [Test]
        public void should_return_correct_values()
        {
            // A parent is set but nothing is selected, so the page starts with no template name
            // and cannot advance.
            var vm = new SelectProjectTemplatePageViewModel(new CreationInfo { Parent = TestTools.GetIDataObjectMock(Guid.NewGuid()).Object }, _dataObjectServiceMock.Object);
            var expectedValue = "Шаг 1 из 4. Выберите элемент для использования в качестве шаблона";
            var actualValue = vm.GetTitle();
            Assert.AreEqual(expectedValue, actualValue);
            expectedValue = "";
            actualValue = vm.GetTemplateName();
            Assert.AreEqual(expectedValue, actualValue);
            // Both reads expect null, so the caption stays null on repeated calls.
            actualValue = vm.NextButtonCaption();
            Assert.IsNull(actualValue);
            actualValue = vm.NextButtonCaption();
            Assert.IsNull(actualValue);
            // Going back is refused, and going forward is refused while nothing is selected.
            Assert.IsFalse(vm.CanGoBack());
            Assert.IsFalse(vm.CanGoNext());
        }

        [Test]
        public void should_can_go_next_when_selected_project()
        {
            var creationInfo = new CreationInfo();
            var selectedItemTypeMock = TestTools.GetITypeMock();
            var parentTypeMock = TestTools.GetITypeMock();
            // Type children are integer type ids, so listing the selected type's Id here makes it
            // an allowed child of the parent's type.
            parentTypeMock.Setup(t => t.Children).Returns(new ReadOnlyCollection<int>(new List<int>
                {
                    selectedItemTypeMock.Object.Id
                }));
            var parent = TestTools.GetIDataObjectMock(parentTypeMock);
            creationInfo.Parent = parent.Object;
            var vm = new SelectProjectTemplatePageViewModel(creationInfo, _dataObjectServiceMock.Object);
            // Set after construction but before selection, which is enough because it only matters
            // when the selection is evaluated.
            selectedItemTypeMock.Setup(t => t.IsMountable).Returns(true);
            var nodeViewModel = TestTools.GetNodeViewModel(TestTools.GetIDataObjectMock(selectedItemTypeMock), _dataObjectServiceMock);
            vm.ObjectsTreeViewModel.SelectedItem = nodeViewModel;
            Assert.IsTrue(vm.CanGoNext());
        }

        [Test]
        public void should_not_can_go_next_when_selected_project()
        {
            var creationInfo = new CreationInfo();
            var vm = new SelectProjectTemplatePageViewModel(creationInfo, _dataObjectServiceMock.Object);
            var selectedItemTypeMock = TestTools.GetITypeMock();
            selectedItemTypeMock.Setup(t => t.IsMountable).Returns(false);
            var selectedItem = TestTools.GetIDataObjectMock(selectedItemTypeMock);
            // The parent's id is taken from the selected item's ParentId. Here the selected type
            // is not mountable and the parent's type lists no child types, so CanGoNext must stay
            // false.
            var parent = TestTools.GetIDataObjectMock(selectedItem.Object.ParentId);
            creationInfo.Parent = parent.Object;
            var nodeViewModel = TestTools.GetNodeViewModel(selectedItem, _dataObjectServiceMock);
            vm.ObjectsTreeViewModel.SelectedItem = nodeViewModel;
            Assert.IsFalse(vm.CanGoNext());
            // Clearing the selection must keep CanGoNext false rather than fail on a null item.
            vm.ObjectsTreeViewModel.SelectedItem = null;
            Assert.IsFalse(vm.CanGoNext());
        }

        [Test]
        public void should_save_selected_project()
        {
            var creationInfo = new CreationInfo();
            var vm = new SelectProjectTemplatePageViewModel(creationInfo, _dataObjectServiceMock.Object);
            var selectedItemTypeMock = TestTools.GetITypeMock();
            selectedItemTypeMock.Setup(t => t.IsMountable).Returns(true);
            var viewModel = TestTools.GetNodeViewModel(TestTools.GetIDataObjectMock(selectedItemTypeMock), _dataObjectServiceMock);
            vm.ObjectsTreeViewModel.SelectedItem = viewModel;
            // Selecting a mountable item writes its Source object into CreationInfo.Template, even
            // with no parent set.
            Assert.AreEqual(creationInfo.Template, viewModel.Source);
        }

        [Test]
        public void should_update_state_when_select()
        {
            var vm = new SelectProjectTemplatePageViewModel(new CreationInfo(), _dataObjectServiceMock.Object);
            var viewModel = TestTools.GetNodeViewModel(TestTools.GetIDataObjectMock(TestTools.GetITypeMock()), _dataObjectServiceMock);
            var isUpdateEventRaised = false;
            // The handler only flags that the event fired. Selecting a type with no extra setups
            // must still raise it.
            vm.UpdateState += (sender, args) => isUpdateEventRaised = true;
            vm.ObjectsTreeViewModel.SelectedItem = viewModel;
            Assert.IsTrue(isUpdateEventRaised);
        }
    }
}
