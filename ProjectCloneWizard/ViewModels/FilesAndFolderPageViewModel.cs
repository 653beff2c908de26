/*
 * Stores the nodes handed to SetNodes as CreationInfo.StorageNodes and keeps no copy-access state
 * of its own. CopyAccessForFiles reads and writes CreationInfo directly, so the process page sees
 * the user's choice.
 */
using System.Collections.ObjectModel;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.ObjectsTree;

namespace ProjectCloneWizard.ViewModels
{
    public class FilesAndFolderPageViewModel : TemplateTreePageViewModel
    {
        public FilesAndFolderPageViewModel(CreationInfo creationInfo, IDataObjectServiceFactory factory) : base(creationInfo, factory)
        {
        }

        public bool CopyAccessForFiles
        {
            get => CreationInfo.CopyAccessForFiles;
            set => CreationInfo.CopyAccessForFiles = value;
        }

        public override string GetTitle() => "Шаг 3 из 4. Выберите необходимые файлы и папки";

        protected override void SetNodes(ReadOnlyObservableCollection<NodeViewModel> nodes) =>
            CreationInfo.StorageNodes = nodes;
    }
}
