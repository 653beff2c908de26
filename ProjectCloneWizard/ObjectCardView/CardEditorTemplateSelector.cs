/*
 * Picks the WPF editor template for one card field from its CardControlViewModel. The choice is
 * based on the attribute's type and, for strings, on its reference-book configuration. All
 * templates come from the shared CardEditorTemplates instance. Attribute types, editor types and
 * book kinds that have no template throw an exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.ObjectCardView
{
    public class CardEditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // This is a direct cast, so any non-null item of another type throws
            // InvalidCastException; a null item passes the cast and gets no template.
            var cardControlViewModel = (CardControlViewModel)item;

            if (cardControlViewModel == null)
            {
                return null;
            }

            switch (cardControlViewModel.Attribute.Type)
            {
                case AttributeType.String:
                    // A string with no configuration, or any read-only string, uses the plain text
                    // editor, so a read-only reference-book value is shown as text instead of as a
                    // picker.
                    if (string.IsNullOrEmpty(cardControlViewModel.Attribute.Configuration) ||
                        cardControlViewModel.IsReadOnly)
                    {
                        return CardEditorTemplates.Instance.StringEditTemplate;
                    }

                    var isReferenceBook =
                        cardControlViewModel.AttributeFormatParser.TryParseReferenceBookConfiguration(
                            cardControlViewModel.Attribute.Configuration,
                            out var referenceBookConfiguration);

                    // A configuration that does not parse as a reference book also falls back to
                    // the plain text editor.
                    if (!isReferenceBook)
                    {
                        return CardEditorTemplates.Instance.StringEditTemplate;
                    }

                    switch (referenceBookConfiguration.EditorType)
                    {
                        case RefBookEditorType.Dialog:
                            return CardEditorTemplates.Instance.ReferenceBookDialogEditTemplate;
                        case RefBookEditorType.ComboBox:
                            // Combo-box editors are chosen by book kind: Enums, Persons and
                            // Positions each have their own template, and any other kind throws.
                            switch (referenceBookConfiguration.Kind)
                            {
                                case RefBookKind.Enums:
                                    return CardEditorTemplates.Instance.ReferenceBookComboBoxEnumEditTemplate;
                                case RefBookKind.Persons:
                                    return CardEditorTemplates.Instance.ReferenceBookComboBoxEditTemplate;
                                case RefBookKind.Positions:
                                    return CardEditorTemplates.Instance.ReferenceBookComboBoxOrgUnitEditTemplate;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        default:
                            // The message carries the name of the unsupported editor type.
                            throw new NotSupportedException("ReferenceBookAttributeEditorType." +
                                                            referenceBookConfiguration.EditorType);
                    }
                case AttributeType.Integer:
                    return CardEditorTemplates.Instance.LongEditTemplate;
                case AttributeType.Double:
                    return CardEditorTemplates.Instance.DoubleEditTemplate;
                case AttributeType.DateTime:
                    return CardEditorTemplates.Instance.DateEditTemplate;
                case AttributeType.Decimal:
                    return CardEditorTemplates.Instance.DecimalEditTemplate;
                case AttributeType.Numerator:
                    // The numerator editor depends on the card's edit mode; in edit mode the
                    // numerator is edited as a string.
                    return cardControlViewModel.EditMode
                        ? CardEditorTemplates.Instance.NumeratorStringEditTemplate
                        : CardEditorTemplates.Instance.NumeratorEditTemplate;
                default:
                    // Any attribute type not listed above throws, so each new AttributeType needs
                    // its own case here.
                    throw new NotSupportedException();
            }
        }
    }
}
