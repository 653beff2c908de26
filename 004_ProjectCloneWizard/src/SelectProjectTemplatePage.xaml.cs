using System.Windows;
using System.Windows.Controls;
using ProjectCloneWizard.ViewModels;

namespace ProjectCloneWizard
{
    public partial class SelectProjectTemplatePage : Page
    {
        public SelectProjectTemplatePage()
        {
            InitializeComponent();
            // Loading is deferred to Loaded, so a DataContext set after construction is picked up.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as SelectProjectTemplatePageViewModel)?.Load();
        }
    }
}
