using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    public partial class ProcessPage : Page
    {
        public ProcessPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Nothing starts unless DataContext is already a ProcessPageViewModel when the page
            // loads.
            if (!(DataContext is ProcessPageViewModel viewModel))
                return;
            await viewModel.Start();
        }
    }
}
