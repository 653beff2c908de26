using System;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Wizard;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// A wizard page: the buttons' state and captions, which the wizard asks for.
    /// </summary>
    public abstract class WizardPageViewModel : PropertyChangedBase, IWizardNavigationService, IWizardCaptionProvider
    {
        protected WizardPageViewModel(CreationInfo creationInfo)
        {
            CreationInfo = creationInfo;
        }

        protected CreationInfo CreationInfo { get; }

        public event EventHandler UpdateState;
        public event EventHandler NavigateNext;

        public abstract string GetTitle();

        /// <summary>
        /// The kind (type title) of the chosen template.
        /// </summary>
        public virtual string GetTemplateName() => CreationInfo.Template?.Type.Title;

        public virtual bool CanGoNext() => true;
        public virtual bool CanGoBack() => true;
        public virtual string NextButtonCaption() => null;
        public virtual void Cancel() { }

        protected void RaiseUpdateState() => UpdateState?.Invoke(this, EventArgs.Empty);
        protected void RaiseNavigateNext() => NavigateNext?.Invoke(this, EventArgs.Empty);
    }
}
