// Stand-in for the desktop client's theme library (Welletec.Pilot.Theme.Controls, .Controls.Windows.Tools,
// .Tools, .ColorScheme, Welletec.Pilot.Themes): the window, controls and helpers that the plug-ins use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// The client's themed window.
    /// </summary>
    public class PureWindow : Window
    {
    }

    /// <summary>
    /// A text box with a command button on each side.
    /// </summary>
    public class ButtonEdit : TextBox
    {
        public ICommand LeftCommand { get; set; }
        public object LeftCommandParameter { get; set; }
        public ICommand RightCommand { get; set; }
        public object RightCommandParameter { get; set; }
    }

    public interface IToolbarButtonItem
    {
        string Name { get; set; }
        object Header { get; set; }
        ImageSource Icon { get; set; }
        ICommand Command { get; set; }
        object CommandParameter { get; set; }
        bool? IsEnabled { get; }
    }

    public interface IToolbarToggleButtonItem : IToolbarButtonItem
    {
        bool IsChecked { get; set; }
    }
}

namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    public static class WindowExtensions
    {
        /// <summary>
        /// The result a non-modal window closed with.
        /// </summary>
        public static readonly DependencyProperty CloseNonModalWindowResultProperty =
            DependencyProperty.RegisterAttached("CloseNonModalWindowResult", typeof(bool), typeof(WindowExtensions), new PropertyMetadata(false));

        public static void CloseWithResult(this Window window, bool result)
        {
            window.SetValue(CloseNonModalWindowResultProperty, result);
            window.Close();
        }
    }
}

namespace Welletec.Pilot.Theme.Tools
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public static class LayoutHelper
    {
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var current = child;
            while (current != null && !(current is T))
                current = VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current);
            return current as T;
        }
    }

    public abstract class BaseValueConverter : IMultiValueConverter
    {
        public abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public interface ISingleValidationErrorHandler
    {
        bool HasValidationError { get; set; }
        string Error { get; set; }
    }
}

namespace Welletec.Pilot.Theme.ColorScheme
{
    public static class ColorScheme
    {
        public static Color AccentColor { get; private set; }
        public static string Theme { get; private set; }

        public static void Initialize(Color accentColor, string theme)
        {
            AccentColor = accentColor;
            Theme = theme;
        }
    }
}

namespace Welletec.Pilot.Themes
{
    public static class ThemeNames
    {
        public const string Jedi = "Jedi";
    }
}
