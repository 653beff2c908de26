/*
 * Attached behavior that, while Enabled is true on an element, rewrites text pasted into it so
 * that line breaks become spaces, keeping the pasted value on one line. Turning Enabled off
 * removes the paste handler again.
 */
using System;
using System.Windows;

namespace ProjectCloneWizard.ObjectCardView
{
    public class RemoveLineBreaksOnPastingBehavior
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool),
                typeof(RemoveLineBreaksOnPastingBehavior), new PropertyMetadata(false, OnEnableChanged));

        public static void SetEnabled(DependencyObject element, bool value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static bool GetEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(EnabledProperty);
        }

        private static void OnEnableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback fires only when the value actually changes, so the handler is added
            // once each time the value switches to true; any other value removes it.
            if ((e.NewValue is bool) && (bool)e.NewValue)
            {
                DataObject.AddPastingHandler(sender, OnPaste);
                return;
            }

            DataObject.RemovePastingHandler(sender, OnPaste);
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Unicode text is preferred, with the plain Text format as the fallback. The same
            // format is used to write the result back.
            var dataFormat = e.DataObject.GetDataPresent(
                ToDataFormats(TextDataFormat.UnicodeText), false) ? TextDataFormat.UnicodeText : TextDataFormat.Text;
            var text = (string)e.DataObject.GetData(ToDataFormats(dataFormat));

            // When there is no text in either format, for example when an image is pasted, the
            // paste goes ahead unchanged.
            if (text == null)
            {
                return;
            }

            // Environment.NewLine becomes one space, and so does a lone "\n" or "\r".
            text = text.Replace(Environment.NewLine, " ").Replace('\n', ' ').Replace('\r', ' ');
            // The replacement holds only the flattened text, so any other formats in the original
            // paste, such as rich text, are dropped. For example, "a\r\n\nb" arrives as "a  b",
            // with two spaces.
            var data = new DataObject();
            data.SetData(ToDataFormats(dataFormat), text);
            e.DataObject = data;
        }

        /// <summary>
        /// Maps a TextDataFormat value to its DataFormats name, falling back to UnicodeText for any
        /// value not listed; only Text and UnicodeText are passed in here.
        /// </summary>
        private static string ToDataFormats(TextDataFormat format)
        {
            switch (format)
            {
                case TextDataFormat.Text:
                    return DataFormats.Text;
                case TextDataFormat.UnicodeText:
                    return DataFormats.UnicodeText;
                case TextDataFormat.Rtf:
                    return DataFormats.Rtf;
                case TextDataFormat.Html:
                    return DataFormats.Html;
                case TextDataFormat.CommaSeparatedValue:
                    return DataFormats.CommaSeparatedValue;
                default:
                    return DataFormats.UnicodeText;
            }
        }
    }
}
