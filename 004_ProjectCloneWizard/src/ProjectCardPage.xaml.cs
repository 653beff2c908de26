using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Логика взаимодействия для ProjectCardPage.xaml
    /// </summary>
    public partial class ProjectCardPage : Page
    {
        public ProjectCardPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// This page calls LoadCard, not Load; any other DataContext type leaves the card unloaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as ProjectCardPageViewModel)?.LoadCard();
        }
    }
}
