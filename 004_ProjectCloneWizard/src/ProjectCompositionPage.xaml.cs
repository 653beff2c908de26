using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Логика взаимодействия для ProjectCompositionPage.xaml
    /// </summary>
    public partial class ProjectCompositionPage : Page
    {
        public ProjectCompositionPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Without a ProjectCompositionPageViewModel DataContext, the cast yields null and Load is
        /// skipped.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ProjectCompositionPageViewModel)?.Load();
        }
    }
}
