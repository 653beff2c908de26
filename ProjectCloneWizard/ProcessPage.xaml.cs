/*
 * Page code-behind that awaits Start on its ProcessPageViewModel inside an async void Loaded
 * handler. A DataContext of another type starts nothing.
 */
using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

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
            if (!(DataContext is ProcessPageViewModel vm))
                return;
            await vm.Start();
        }
    }

}
