using System.Collections.ObjectModel;

namespace Welletec.Pilot.SDK.ChatsSample
{
	internal class MessagesViewModel : Welletec.Pilot.SDK.Controls.PropertyChangedBase
	{
		private ObservableCollection<MessageViewModel> _messagesCollection;

		/// <summary>
		/// Notifies only when a different collection instance is assigned; item changes come from
		/// the collection itself.
		/// </summary>
		public ObservableCollection<MessageViewModel> MessagesCollection
		{
			get
			{
				return _messagesCollection;
			}
			set
			{
				if (_messagesCollection != value)
				{
					_messagesCollection = value;
					NotifyOfPropertyChange("MessagesCollection");
				}
			}
		}
	}
}
