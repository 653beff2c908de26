/*
 * Holds the message collection bound to MessagesView. Assigning a different collection notifies
 * the view, and ObservableCollection itself reports changes to the items inside it.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.SDK.Controls;

namespace Welletec.Pilot.SDK.ChatsSample
{
	internal class MessagesViewModel : PropertyChangedBase
	{
		private ObservableCollection<MessageViewModel> _messagesCollection;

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
					NotifyOfPropertyChange(nameof(MessagesCollection));
				}
			}
		}
	}
}
