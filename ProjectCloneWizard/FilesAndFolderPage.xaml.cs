/*
 * Page code-behind that calls Load on its FilesAndFolderPageViewModel on every Loaded event. Any
 * other DataContext is skipped.
 */
using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Interaction logic for FilesAndFolderPage.xaml
    /// </summary>
    public partial class FilesAndFolderPage : Page
    {
        public FilesAndFolderPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as FilesAndFolderPageViewModel)?.Load();
        }
    }
}
