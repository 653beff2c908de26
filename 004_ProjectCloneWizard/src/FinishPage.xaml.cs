using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    public partial class FinishPage : Page
    {
        public FinishPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// A DataContext of another type, or null, makes this handler do nothing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as FinishPageViewModel)?.Load();
        }
    }
}
