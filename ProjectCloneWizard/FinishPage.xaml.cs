/*
 * Page code-behind that calls Load on its FinishPageViewModel each time the page raises Loaded.
 * Nothing happens for a DataContext of another type.
 */
using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : Page
    {
        public FinishPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            (DataContext as FinishPageViewModel)?.Load();
        }
    }
}
