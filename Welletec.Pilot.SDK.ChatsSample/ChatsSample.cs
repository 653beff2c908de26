/*
 * Adds a "Chats Sample" button to the new-tab page. Clicking it loads chats and their messages,
 * turns the text messages into rows sorted newest first, and puts a view bound to those rows into
 * the tab that was active. The class then observes the repository's chat and message streams. New
 * chats are added to _loadedChats. Incoming text and edit messages change the shared collection on
 * the UI dispatcher. Message updates are ignored until a view exists, and also when their chat is
 * not in _loadedChats.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK.ChatsSample
{
    [Export(typeof(INewTabPage))]
    [ExportMetadata("Name", "Chats Sample")]
    public class ChatsSample : INewTabPage, IObserver<IChatInfo>, IObserver<IChatMessage>
    {
        private readonly IMessagesRepository _repository;
        private readonly IObjectsRepository _objRepository;
        private readonly ITabServiceProvider _tabServiceProvider;
        /// <summary>
        /// Passed to AddButton and compared in OnButtonClick, so both must use this same value.
        /// </summary>
        private const string OPEN_CHATS_COMMAND = "OpenChatsCommand";
        private MessagesViewModel _viewModel;
        /// <summary>
        /// Starts empty, so the lookups in OnNext work before the first click; messages whose chat
        /// is missing here are dropped.
        /// </summary>
        private List<IChatInfo> _loadedChats;
        private IDisposable _chatsSubscription;
        private IDisposable _messagesSubscription;

        [ImportingConstructor]
        public ChatsSample(IMessagesRepository repository, IObjectsRepository objRepository, ITabServiceProvider tabServiceProvider)
        {
            _repository = repository;
            _objRepository = objRepository;
            _tabServiceProvider = tabServiceProvider;
            _loadedChats = new List<IChatInfo>();
        }

        public void BuildNewTabPage(INewTabPageHost host)
        {
            host.AddButton("Chats Sample", OPEN_CHATS_COMMAND, "Open tab with chats sample", null);
        }

        /// <summary>
        /// Clicks on any other button name are ignored. The title is read before the load is
        /// awaited, so the content goes to the tab that was active when the button was clicked.
        /// </summary>
        public async void OnButtonClick(string name)
        {
            if (name != OPEN_CHATS_COMMAND)
                return;

            var title = _tabServiceProvider.GetActiveTabPageTitle();
            var chatsView = await CreateChatsView();
            _tabServiceProvider.UpdateTabPageContent(title, "Chats Sample", chatsView);
        }

        private async Task<MessagesView> CreateChatsView()
        {
            var chatsInfo = await _repository.LoadChatsAsync(DateTime.Now, 100, false);
            // Replaces any chats gathered from earlier notifications with the freshly loaded set.
            _loadedChats = chatsInfo.ToList();
            var messageViewModels = new List<MessageViewModel>();
            
            foreach (var chat in chatsInfo)
            {
                // Each chat's messages are awaited before the next chat is loaded.
                var chatMessages = await _repository.LoadMessagesAsync(chat.Chat.Id, DateTime.MinValue, DateTime.MaxValue, int.MaxValue);

                foreach (var chatMessage in chatMessages.OrderBy(x => x.ServerDateUtc))
                {
                    var vm = CreateMessageViewModel(chatMessage, chat);
                    // Non-text messages come back as null and get no row.
                    if (vm != null)
                        messageViewModels.Add(vm);
                }
            }

            var chatsView = new MessagesView();

            // The newest-first order set here is the order OnNext keeps when it inserts or
            // re-sorts.
            _viewModel = new MessagesViewModel()
            {
                MessagesCollection = new ObservableCollection<MessageViewModel>(messageViewModels.OrderByDescending(x => x.MessageTime))
            };

            chatsView.DataContext = _viewModel;
            // Subscribed only after _viewModel is set, so the null check in OnNext lets updates
            // through only once the view exists. A later click replaces the subscriptions of the
            // one before.
            _chatsSubscription?.Dispose();
            _messagesSubscription?.Dispose();
            _chatsSubscription = _repository.SubscribeChats().Subscribe(this);
            _messagesSubscription = _repository.SubscribeChatMessages().Subscribe(this);

            return chatsView;
        }

        private MessageViewModel CreateMessageViewModel(IChatMessage chatMessage, IChatInfo chatInfo)
        {
            // Edit messages never become rows of their own; they are applied through
            // RelatedMessages of the message they change.
            if (chatMessage.Type != MessageType.Text)
                return null;

            // The latest edit by server date wins, e.g. with edits at 10:00 and 10:05 the row
            // shows the 10:05 text and time.
            var editedMessage = chatMessage.RelatedMessages.Where(x => x.Type == MessageType.Edit)
                                 .OrderByDescending(x => x.ServerDateUtc).FirstOrDefault();

            var text = editedMessage != null ? editedMessage.GetData<ITextMessageData>().Text : chatMessage.GetData<ITextMessageData>().Text;
            // For person chats the chat name is parsed as a person id, and the row shows that
            // person's display name, or null if no person is found.
            var chatName = chatInfo.Chat.Type == ChatKind.Person ? _objRepository.GetPerson(int.Parse(chatInfo.Chat.Name))?.DisplayName : chatInfo.Chat.Name;

            // MessageTime takes the edit's server time, then the message's server time, then the
            // current UTC time, and converts it to local time.
            return new MessageViewModel()
            {
                MessageId = chatMessage.Id,
                ChatName = chatName,
                Text = text,
                Author = _objRepository.GetPerson(chatMessage.CreatorId)?.DisplayName,
                MessageTime = (editedMessage?.ServerDateUtc ?? chatMessage.ServerDateUtc ?? DateTime.UtcNow).ToLocalTime()
            };
        }

        public async void OnNext(IChatMessage value)
        {
            // Ignores messages until CreateChatsView has built the collection.
            if (_viewModel?.MessagesCollection == null)
                return;

            if (value.Type != MessageType.Text && value.Type != MessageType.Edit)
                return;

            // Only messages from known chats are shown, which is why OnNext(IChatInfo) records new
            // chats.
            var chat = _loadedChats.FirstOrDefault(c => c.Chat.Id == value.ChatId);
            if (chat == null)
                return;

            if (value.Type == MessageType.Edit)
            {
                // An edit finds its target through RelatedMessageId; without one there is nothing
                // to change.
                var originalMessageId = value.RelatedMessageId;
                if (originalMessageId == null)
                    return;

                // Look for the original message
                var existingMessage = Application.Current.Dispatcher.Invoke(() => _viewModel.MessagesCollection
                    .FirstOrDefault(m => m.MessageId == originalMessageId));

                // Edits to messages that are not displayed are dropped.
                if (existingMessage != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        existingMessage.Text = value.GetData<ITextMessageData>().Text;
                        // Falls back to the client time when the server time is missing.
                        existingMessage.MessageTime = (value.ServerDateUtc ?? value.ClientDateUtc).ToLocalTime();
                        
                        // The edited row's new time can change its place. ObservableCollection has
                        // no sort, so the rows are copied, cleared and added back newest first.
                        var messages = _viewModel.MessagesCollection.ToList();
                        _viewModel.MessagesCollection.Clear();
                      
                        foreach (var message in messages.OrderByDescending(x => x.MessageTime))
                        {
                            _viewModel.MessagesCollection.Add(message);
                        }
                    });
                }
                return;
            }

            // Skips a message that is already displayed, such as one that was loaded at startup
            // and then also came through the subscription.
            var existing = Application.Current.Dispatcher.Invoke(() => _viewModel.MessagesCollection.FirstOrDefault(m => m.MessageId == value.Id));
            if (existing != null)
                return;

            var messageViewModel = CreateMessageViewModel(value, chat);
            if (messageViewModel != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Inserts before the first older row. With times 10:05, 10:03, 10:01 and a new
                    // message at 10:02, insertIndex goes 1, then 2, and the loop stops at 10:01,
                    // giving index 2. If no row is older, or the list is empty, the row goes at
                    // the end. A new row with the same time as existing rows goes after them.
                    int insertIndex = 0;
                    for (int i = 0; i < _viewModel.MessagesCollection.Count; i++)
                    {
                        if (_viewModel.MessagesCollection[i].MessageTime < messageViewModel.MessageTime)
                        {
                            insertIndex = i;
                            break;
                        }
                        insertIndex = i + 1;
                    }
                    _viewModel.MessagesCollection.Insert(insertIndex, messageViewModel);
                });
            }
        }

        /// <summary>
        /// Only new chat ids are added; a repeat notification for a known chat does not replace the
        /// stored entry.
        /// </summary>
        public void OnNext(IChatInfo value)
        {
            var existingChat = _loadedChats.FirstOrDefault(c => c.Chat.Id == value.Chat.Id);
            if (existingChat == null)
            {
                _loadedChats.Add(value);
            }
        }

        public void OnError(Exception error)
        {
            // not needed here
        }

        public void OnCompleted()
        {
            // not needed here
        }
    }
}
