/*
 * Page code-behind that asks its ProjectCardPageViewModel to load the card whenever the page
 * raises Loaded. Other DataContext types are ignored.
 */
using ProjectCloneWizard.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ProjectCloneWizard
{
	public partial class ProjectCardPage : Page
    {
        public ProjectCardPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            (DataContext as ProjectCardPageViewModel)?.LoadCard();
        }
    }
}
