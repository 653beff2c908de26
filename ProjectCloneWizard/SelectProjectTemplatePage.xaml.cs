using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard
{
    public partial class SelectProjectTemplatePage : Page
    {
        public SelectProjectTemplatePage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Loads the template list each time the page is loaded, if the view model is bound.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as SelectProjectTemplatePageViewModel)?.Load();
        }

    }
}
