using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Interaction logic for ProjectCompositionPage.xaml
    /// </summary>
    public partial class ProjectCompositionPage : Page
    {
        public ProjectCompositionPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Loads the composition on page load; does nothing when another DataContext is set.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ProjectCompositionPageViewModel)?.Load();
        }
    }
}
