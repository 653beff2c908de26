// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK, .Data): chats and their messages.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.SDK.Data;

namespace Welletec.Pilot.SDK
{
    public interface IMessagesRepository
    {
        Task<IEnumerable<IChatInfo>> LoadChatsAsync(DateTime dateFrom, int maxCount, bool onlyUnread);
        Task<IEnumerable<IChatMessage>> LoadMessagesAsync(Guid chatId, DateTime dateFrom, DateTime dateTo, int maxCount);
        IObservable<IChatInfo> SubscribeChats();
        IObservable<IChatMessage> SubscribeChatMessages();
    }
}

namespace Welletec.Pilot.SDK.Data
{
    public enum ChatKind
    {
        Group,
        Person,
        ObjectRelated
    }

    public enum MessageType
    {
        Text,
        Edit,
        ChatCreation,
        ChatMembers,
        MessageRead
    }

    public interface IChat
    {
        Guid Id { get; }
        string Name { get; }
        ChatKind Type { get; }
    }

    public interface IChatInfo
    {
        IChat Chat { get; }
    }

    public interface ITextMessageData
    {
        string Text { get; }
    }

    public interface IChatMessage
    {
        Guid Id { get; }
        Guid ChatId { get; }
        MessageType Type { get; }
        int CreatorId { get; }
        DateTime? ServerDateUtc { get; }
        DateTime ClientDateUtc { get; }
        Guid? RelatedMessageId { get; }
        IEnumerable<IChatMessage> RelatedMessages { get; }
        T GetData<T>();
    }
}
