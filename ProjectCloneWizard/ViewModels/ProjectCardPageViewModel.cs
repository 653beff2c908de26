using System;
using System.Linq;
using ProjectCloneWizard.Common;
using ProjectCloneWizard.Data;
using Welletec.Pilot.SDK.ObjectCard;

namespace ProjectCloneWizard.ViewModels
{
    /// <summary>
    /// Step 4: the object card of the new element, filled with the template's values.
    /// </summary>
    public class ProjectCardPageViewModel : WizardPageViewModel
    {
        private readonly IObjectCardControlProvider _cardControlProvider;
        private IObjectCardControl _card;
        private Guid _templateId;

        public ProjectCardPageViewModel(CreationInfo creationInfo, IObjectCardControlProvider cardControlProvider) : base(creationInfo)
        {
            _cardControlProvider = cardControlProvider;
        }

        public object CardView => _card?.View;

        /// <summary>
        /// Keeps the card, and what the user typed, while the template is the same.
        /// </summary>
        public void LoadCard()
        {
            if (_card != null && _templateId == CreationInfo.Template.Id)
                return;
            _templateId = CreationInfo.Template.Id;
            _card = _cardControlProvider.GetNewObjectCardControl(CreationInfo.Template.Type, CreationInfo.Template.Attributes);
            NotifyOfPropertyChanged(() => CardView);
        }

        public override string GetTitle() => "Шаг 4 из 4. Заполните карточку объекта";

        public override string NextButtonCaption() => "Создать";

        /// <summary>
        /// The card's values become the new element's attributes when the wizard moves on.
        /// </summary>
        public override bool CanGoNext()
        {
            if (_card != null)
                CreationInfo.Attributes = _card.Values.ToDictionary(x => x.Key, x => DValue.GetDValue(x.Value));
            return true;
        }
    }
}
