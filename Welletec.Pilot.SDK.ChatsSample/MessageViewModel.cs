/*
 * Holds one displayed message row. Text and MessageTime raise PropertyChanged only when the value
 * really changes, so a bound view refreshes when an edit is applied. MessageId, ChatName and
 * Author are set only when the row is created.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.SDK.ChatsSample
{
	internal class MessageViewModel : INotifyPropertyChanged
	{
		private string _text;
		private DateTime _messageTime;

		public Guid MessageId { get; set; }
		public string ChatName { get; set; }
		public string Author { get; set; }

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				if (_text != value)
				{
					_text = value;
					OnPropertyChanged();
				}
			}
		}

		public DateTime MessageTime
		{
			get
			{
				return _messageTime;
			}
			set
			{
				if (_messageTime != value)
				{
					_messageTime = value;
					OnPropertyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
