/*
 * Second wizard step over the template tree of its base class: each time the base Load builds a
 * new tree, SetNodes stores that tree's nodes in CreationInfo.ObjectsNodes. CopyAccessForObjects
 * keeps no state of its own and reads and writes the shared CreationInfo.
 */
using System.Collections.ObjectModel;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.ObjectsTree;

namespace ProjectCloneWizard.ViewModels
{
    public class ProjectCompositionPageViewModel : TemplateTreePageViewModel
    {
        public ProjectCompositionPageViewModel(CreationInfo creationInfo, IDataObjectServiceFactory factory) : base(creationInfo, factory)
        {
        }

        public bool CopyAccessForObjects
        {
            get => CreationInfo.CopyAccessForObjects;
            set => CreationInfo.CopyAccessForObjects = value;
        }

        public override string GetTitle() => "Шаг 2 из 4. Выберите необходимые элементы состава";

        protected override void SetNodes(ReadOnlyObservableCollection<NodeViewModel> nodes) =>
            CreationInfo.ObjectsNodes = nodes;
    }
}
