using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Логика взаимодействия для FilesAndFolderPage.xaml
    /// </summary>
    public partial class FilesAndFolderPage : Page
    {
        public FilesAndFolderPage()
        {
            InitializeComponent();
            // Load is called on each Loaded event, so returning to this page runs it again.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as FilesAndFolderPageViewModel)?.Load();
        }
    }
}
