using System;
using ProjectCloneWizard.Common;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// For a project: the checked structure of the template goes into the project itself.
    /// </summary>
    public class UpdateStructProcessPageViewModel : ProcessPageViewModel
    {
        public UpdateStructProcessPageViewModel(CreationInfo creationInfo, IObjectModifier modifier, IObjectsRepository repository, IFileProvider fileProvider)
            : base(creationInfo, modifier, repository, fileProvider)
        {
        }

        public override string GetTitle() => "Добавление структуры";

        protected override Guid CreateRoot() => CreationInfo.Parent.Id;
    }
}
