/*
 * Holds the state behind one attribute editor on an object card: the current value, the value it
 * started with, the display format and culture, and the read-only and validation flags. The
 * constructor stores the initial value as a DValue so that IsDataChanged can later compare the
 * current value against it. For reference-book attributes, the command opens a selection dialog
 * through the dialog service. It turns each chosen entry into a display string and joins them with
 * "; " into Value. When exactly one entry is chosen, its attributes go to the auto-complete
 * service.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using ProjectCloneWizard.Data;
using Welletec.Pilot.SDK;
using Welletec.Pilot.Theme.Tools;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard.ObjectCardView
{
    /// <summary>
    /// Raises change notifications through NotifyOfPropertyChanged for IsReadOnly, Value, Format,
    /// Culture and HasValidationError.
    /// </summary>
    internal class CardControlViewModel : PropertyChangedBase, ISingleValidationErrorHandler
    {
        #region Fields

        private DataType _type;
        private readonly IPilotDialogService _dialogService;
        private readonly IObjectsRepository _repository;
        private readonly IAttributeFormatParser _attributeFormatParser;
        private IObjectCardAutoComplete _autoComplete;
        private object _value;
        /// <summary>
        /// Set once from the constructor's initValue and never reassigned, so IsDataChanged always
        /// compares against the state the card opened with; it can be null, which the constructor
        /// checks for.
        /// </summary>
        private readonly DValue _originalValue;
        private string _format;
        private string _culture;
        private bool _editMode;

        #endregion

        /// <summary>
        /// Win32 call that returns the active window of the calling thread; its handle is passed as
        /// the parent window of the dialogs opened below.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        #region .ctor

        public CardControlViewModel(
            AttributeWrapper attribute,
            DataType type,
            object initValue,
            bool isReadOnly,
            IPilotDialogService dialogService,
            IObjectsRepository repository,
            IObjectCardAutoComplete autoComplete,
            IAttributeFormatParser attributeFormatParser,
            bool editMode)
        {
            // All five references are required. They are checked in this order, so when several
            // are null the exception names the first one that fails.
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (attributeFormatParser == null)
            {
                throw new ArgumentNullException(nameof(attributeFormatParser));
            }

            if (autoComplete == null)
            {
                throw new ArgumentNullException(nameof(autoComplete));
            }

            if (attribute == null)
            {
                throw new ArgumentNullException(nameof(attribute));
            }

            _type = type;
            _dialogService = dialogService;
            _repository = repository;
            _attributeFormatParser = attributeFormatParser;
            _autoComplete = autoComplete;
            _editMode = editMode;

            // Attribute must be set before the two parser calls below, because both read its
            // Configuration.
            Attribute = attribute;

            _originalValue = DValue.GetDValue(initValue);

            _value = initValue;
            IsReadOnly = isReadOnly;

            Format = _attributeFormatParser.GetAttributeFormat(Attribute.Configuration);

            // Only a date value with no configured format gets a fallback, the current culture's
            // short date pattern (for example "M/d/yyyy" under en-US); other value kinds keep
            // whatever the parser returned.
            if (_originalValue != null)
            {
                if (_originalValue.DateValue.HasValue && Format == null)
                {
                    Format = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                }
            }

            Culture = _attributeFormatParser.GetAttributeFormatCulture(Attribute.Configuration);
        }

        #endregion

        /// <summary>
        /// Returns true only when the configuration parses as a reference book and is marked not
        /// editable; a null configuration or a failed parse counts as editable.
        /// </summary>
        private static bool IsReadOnlyReferenceBookAttribute(AttributeWrapper attribute,
            IAttributeFormatParser attributeFormatParser)
        {
            if (attribute.Configuration == null)
            {
                return false;
            }

            return attributeFormatParser.TryParseReferenceBookConfiguration(attribute.Configuration,
                       out var configuration) && !configuration.IsEditable;
        }

        #region Properties

        /// <summary>
        /// Recomputed on each read, so it parses Attribute.Configuration again every time, and it
        /// raises no change notification.
        /// </summary>
        public bool IsNotEditableReferenceBookAttribute
            => IsReadOnlyReferenceBookAttribute(Attribute, _attributeFormatParser);

        public IObjectsRepository Repository => _repository;

        public IObjectCardAutoComplete AutoComplete => _autoComplete;

        /// <summary>
        /// Builds a DValue from the current Value and compares it with the stored one through
        /// object.Equals, so the result follows DValue's own equality; a null stored value matches
        /// only a null current DValue.
        /// </summary>
        public bool IsDataChanged
        {
            get
            {
                var dValue = DValue.GetDValue(Value);
                return !Equals(_originalValue, dValue);
            }
        }

        public DataType Type => _type;

        public AttributeWrapper Attribute { get; private set; }

        public IAttributeFormatParser AttributeFormatParser => _attributeFormatParser;

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                NotifyOfPropertyChanged(() => IsReadOnly);
            }
        }
        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                NotifyOfPropertyChanged(() => Value);
            }
        }

        public string Format
        {
            get { return _format; }
            set
            {
                _format = value;
                NotifyOfPropertyChanged(() => Format);
            }
        }

        public string Culture
        {
            get { return _culture; }
            set
            {
                _culture = value;
                NotifyOfPropertyChanged(() => Culture);
            }
        }

        private bool _hasValidationError;
        public bool HasValidationError
        {
            get { return _hasValidationError; }
            set
            {
                _hasValidationError = value;
                NotifyOfPropertyChanged(() => HasValidationError);
            }
        }
        /// <summary>
        /// Assigned without a change notification, unlike HasValidationError.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// Команда, запускающая отобржаение справочника: справочники организационных единиц, должностей, сотрудников.
        /// </summary>
        public ICommand ShowReferenceBookViewCommand => new DelegateCommand(ShowReferenceBookView);

        public bool EditMode => _editMode;

        #endregion

        /// <summary>
        /// Вызывает диалоговое окно справочника: справочники организационных единиц, должностей, сотрудников.
        /// </summary>
        private void ShowReferenceBookView()
        {
            // When the configuration does not parse as a reference book, running the command does
            // nothing.
            if (!_attributeFormatParser.TryParseReferenceBookConfiguration(Attribute.Configuration,
                out var configuration)) return;

            // Positions take their own path: a position picker that allows multiple selection,
            // with each chosen position shown as the person who holds it.
            if (configuration.Kind == RefBookKind.Positions)
            {
                var options = _dialogService.NewOptions()
                    .WithAllowChecking(true)
                    .WithAllowMultiSelect(true)
                    .WithOkButtonCaption("Ok")
                    .WithParentWindow(GetActiveWindow());
                var selection = _dialogService.ShowPositionSelectorDialog(options);

                // Maps each selected position id to a person's name through the int overload. With
                // nothing selected, Value becomes an empty string, because this branch has no
                // early return.
                var orgUnitStrings = selection.Select(x => GetEffectiveAttributeTitle(x.Id));

                Value = string.Join("; ", orgUnitStrings);
                return;
            }

            // The dialog receives the raw configuration and a key built from the type and
            // attribute names; for example, type Project and attribute Manager give
            // "Project-Manager".
            var items = _dialogService
                .ShowReferenceBookDialog(Attribute.Configuration, _type.Name + "-" + Attribute.Name,
                    _dialogService.NewOptions().WithParentWindow(GetActiveWindow()))
                .Select(x => new DataObject(x))
                .ToList();

            // Cancelling or choosing nothing leaves Value untouched.
            if (!items.Any()) return;

            // Each item is rendered through the book's StringFormat; two items titled "A" and "B"
            // with no format give Value "A; B".
            var strings = items.Select(n => GetEffectiveAttributeTitle(n, configuration.StringFormat));

            Value = string.Join("; ", strings);

            // Only a single selection fills other fields: each attribute key/value pair of that
            // item goes to AutoComplete.Fill. With several selections, nothing is filled.
            if (items.Count() == 1)
            {
                foreach (var attr in items.First().Attributes)
                {
                    AutoComplete.Fill(attr.Key, attr.Value);
                }
            }
        }

        /// <summary>
        /// Возвращает строковое представление объекта с учетом формата выбранного справочника.
        /// </summary>
        /// <param name="obj"> Объект для получения строкового представления. </param>
        /// <param name="stringFormat">Формат, заданный в настройках справочника.</param>
        /// <returns> Строковое представление объекта. </returns>
        private string GetEffectiveAttributeTitle(DataObject obj, string stringFormat)
        {
            // A null or empty format falls back to the object's Title; otherwise the parser fills
            // the format from the object's attributes, copied into a dictionary keyed by attribute
            // name.
            return string.IsNullOrEmpty(stringFormat)
                ? obj.Title
                : _attributeFormatParser.AttributesFormat(stringFormat,
                    obj.Attributes.ToDictionary(x => x.Key, x => x.Value));
        }

        /// <summary>
        /// Возвращает строковое представление объекта с учетом формата выбранного справочника.
        /// </summary>
        /// <param name="orgUnitId"> Идентификатор объекта для получения строкового представления. </param>
        /// <returns> Строковое представление объекта. </returns>
        private string GetEffectiveAttributeTitle(int orgUnitId)
        {
            // Scans every person from the repository, keeps those who hold the given position, and
            // picks the one whose entry for that position has the lowest Order; holders with Order
            // 2 and 1 yield the Order 1 holder. On a tie, OrderBy keeps repository order.
            var person = _repository.GetPeople().Select(x => new Person(x))
                .Where(p => p.Positions.Select(m => m.Position).Contains(orgUnitId))
                .OrderBy(o => o.Positions.First(x => x.Position == orgUnitId).Order)
                .FirstOrDefault();

            // When no one holds the position, the result is an empty string, which still takes a
            // slot in the joined list; for example, an empty name followed by B gives "; B".
            return person == null ? string.Empty : person.DisplayName;
        }
    }
}
