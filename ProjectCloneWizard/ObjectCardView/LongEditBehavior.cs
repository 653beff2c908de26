/*
 * Attached behavior that turns a ButtonEdit's left and right buttons into decrement and increment
 * controls for a whole number typed in its text.
 */
using System;
using System.Globalization;
using System.Windows;
using Welletec.Pilot.Theme.Controls;
using Microsoft.Practices.Prism.Commands;

namespace ProjectCloneWizard.ObjectCardView
{
    public class LongEditBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool),
                typeof(LongEditBehavior), new PropertyMetadata(false, OnEnableChanged));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        /// <summary>
        /// Runs on any change of Enable and does not read the new value. The sender must be a
        /// ButtonEdit, or the cast throws. Each button passes the editor itself as its command
        /// parameter.
        /// </summary>
        private static void OnEnableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var editor = (ButtonEdit)sender;
            editor.LeftCommandParameter = editor;
            editor.RightCommandParameter = editor;
            editor.LeftCommand = new DelegateCommand<ButtonEdit>(DecrementValue);
            editor.RightCommand = new DelegateCommand<ButtonEdit>(IncrementValue);
        }

        private static void IncrementValue(ButtonEdit buttonEdit)
            => UpdateValue(buttonEdit, x => ++x);

        private static void DecrementValue(ButtonEdit buttonEdit)
            => UpdateValue(buttonEdit, x => --x);

        /// <summary>
        /// Text that does not parse as a long leaves value at 0, so the text is reset to "0"
        /// instead of being stepped; "41" steps to "42" or "40". The result is written with the
        /// invariant culture.
        /// </summary>
        private static void UpdateValue(ButtonEdit buttonEdit, Func<long, long> func)
        {
            if (long.TryParse(buttonEdit.Text, out var value))
            {
                value = func(value);
            }

            buttonEdit.Text = value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
