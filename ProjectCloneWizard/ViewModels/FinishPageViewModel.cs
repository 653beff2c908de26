/*
 * Shows the wizard's result as a message built from CreationInfo.Exception; as the last page it
 * closes both navigation directions.
 */
using ProjectCloneWizard.Common;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// The result: success, or the error of the process.
    /// </summary>
    public class FinishPageViewModel : WizardPageViewModel
    {
        private string _message;

        public FinishPageViewModel(CreationInfo creationInfo) : base(creationInfo)
        {
        }

        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                NotifyOfPropertyChanged(() => Message);
            }
        }

        public void Load()
        {
            // Load must run after the process page finishes, since the message reflects whatever
            // Exception holds at that moment; null means success.
            Message = CreationInfo.Exception == null
                ? "Элемент успешно создан."
                : "Не удалось создать элемент: " + CreationInfo.Exception.Message;
        }

        public override string GetTitle() => "Готово";

        public override bool CanGoNext() => false;

        public override bool CanGoBack() => false;
    }
}
