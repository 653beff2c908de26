using System;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using ProjectCloneWizard.ObjectsTree;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// Step 1: the element to use as the template, chosen in the tree from the root.
    /// </summary>
    public class SelectProjectTemplatePageViewModel : WizardPageViewModel, IDisposable
    {
        public SelectProjectTemplatePageViewModel(CreationInfo creationInfo, IDataObjectService dataObjectService)
            : base(creationInfo)
        {
            ObjectsTreeViewModel = new ObjectsTreeViewModel(dataObjectService, false);
            ObjectsTreeViewModel.SelectedItemChanged += (sender, args) =>
            {
                CreationInfo.Template = ObjectsTreeViewModel.SelectedItem?.Source;
                RaiseUpdateState();
            };
        }

        public ObjectsTreeViewModel ObjectsTreeViewModel { get; }

        public void Load() => ObjectsTreeViewModel.Load(SystemObjectIds.RootObjectId);

        public override string GetTitle() => "Шаг 1 из 4. Выберите элемент для использования в качестве шаблона";

        public override string GetTemplateName() => ObjectsTreeViewModel.SelectedItem?.Type.Title ?? string.Empty;

        public override bool CanGoBack() => false;

        /// <summary>
        /// The template must be mountable and of a type that the parent may hold.
        /// </summary>
        public override bool CanGoNext()
        {
            var selected = ObjectsTreeViewModel.SelectedItem;
            return selected != null && selected.Type.IsMountable
                   && CreationInfo.Parent != null && CreationInfo.Parent.Type.Children.Contains(selected.Type.Id);
        }

        public void Dispose() => ObjectsTreeViewModel.Dispose();
    }
}
