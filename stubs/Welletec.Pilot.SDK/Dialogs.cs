// Stand-in for the desktop client's SDK (Welletec.Pilot.SDK, .ObjectCard, .Extensions): dialogs,
// attribute formats, the object card, the objects view context and the async helpers. The client
// implements the interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.SDK
{
    public class ObjectsViewContext
    {
        public IEnumerable<IDataObject> SelectedObjects { get; set; }
        /// <summary>
        /// True for the context toolbar of the selected objects.
        /// </summary>
        public bool IsContext { get; set; }
    }

    public interface IDialogOptions
    {
        IDialogOptions WithAllowChecking(bool allowChecking);
        IDialogOptions WithAllowMultiSelect(bool allowMultiSelect);
        IDialogOptions WithOkButtonCaption(string caption);
        IDialogOptions WithParentWindow(IntPtr parent);
    }

    public interface IPilotDialogService
    {
        string Theme { get; }
        string AccentColor { get; }
        IDialogOptions NewOptions();
        IEnumerable<IOrganisationUnit> ShowPositionSelectorDialog(IDialogOptions options);
        IEnumerable<IDataObject> ShowReferenceBookDialog(string configuration, string key, IDialogOptions options);
    }

    public enum RefBookKind
    {
        Objects,
        Enums,
        Persons,
        Positions
    }

    public enum RefBookEditorType
    {
        Dialog,
        ComboBox
    }

    public interface IReferenceBookConfiguration
    {
        bool IsEditable { get; }
        RefBookKind Kind { get; }
        RefBookEditorType EditorType { get; }
        string StringFormat { get; }
    }

    public interface IAttributeFormatParser
    {
        string GetAttributeFormat(string configuration);
        string GetAttributeFormatCulture(string configuration);
        bool TryParseReferenceBookConfiguration(string configuration, out IReferenceBookConfiguration referenceBookConfiguration);
        string AttributesFormat(string format, IDictionary<string, object> attributes);
    }

    public interface IObjectCardAutoComplete
    {
        void Fill(string attributeName, object value);
    }
}

namespace Welletec.Pilot.SDK.ObjectCard
{
    /// <summary>
    /// The client's object card: its view and the values it holds, updated as the user edits.
    /// </summary>
    public interface IObjectCardControl
    {
        object View { get; }
        IDictionary<string, object> Values { get; }
    }

    public interface IObjectCardControlProvider
    {
        IObjectCardControl GetNewObjectCardControl(IType type, IDictionary<string, object> values);
    }
}

namespace Welletec.Pilot.SDK.Extensions
{
    public interface IAsyncMethods
    {
        Task<IList<IDataObject>> GetObjectsAsync(IObjectsRepository repository, IEnumerable<Guid> ids, CancellationToken token);
    }

    public static class AsyncMethodsExtensions
    {
        public static IAsyncMethods AsyncMethods { get; set; } = new RepositoryAsyncMethods();

        public static Task<IList<IDataObject>> GetObjectsAsync(this IObjectsRepository repository, IEnumerable<Guid> ids, CancellationToken token)
        {
            return AsyncMethods.GetObjectsAsync(repository, ids, token);
        }

        /// <summary>
        /// Waits until the repository has sent every requested object once.
        /// </summary>
        private class RepositoryAsyncMethods : IAsyncMethods
        {
            public Task<IList<IDataObject>> GetObjectsAsync(IObjectsRepository repository, IEnumerable<Guid> ids, CancellationToken token)
            {
                var wanted = new HashSet<Guid>(ids);
                var result = new Dictionary<Guid, IDataObject>();
                var completion = new TaskCompletionSource<IList<IDataObject>>();
                if (wanted.Count == 0)
                {
                    completion.SetResult(new List<IDataObject>());
                    return completion.Task;
                }
                var observer = new Observer(o =>
                {
                    lock (result)
                    {
                        if (!wanted.Contains(o.Id) || result.ContainsKey(o.Id))
                            return;
                        result[o.Id] = o;
                        if (result.Count == wanted.Count)
                            completion.TrySetResult(result.Values.ToList());
                    }
                }, e => completion.TrySetException(e));
                var subscription = repository.SubscribeObjects(wanted).Subscribe(observer);
                token.Register(() => completion.TrySetCanceled());
                completion.Task.ContinueWith(t => subscription.Dispose());
                return completion.Task;
            }

            private class Observer : IObserver<IDataObject>
            {
                private readonly Action<IDataObject> _onNext;
                private readonly Action<Exception> _onError;

                public Observer(Action<IDataObject> onNext, Action<Exception> onError)
                {
                    _onNext = onNext;
                    _onError = onError;
                }

                public void OnNext(IDataObject value) => _onNext(value);
                public void OnError(Exception error) => _onError(error);
                public void OnCompleted() { }
            }
        }
    }
}
